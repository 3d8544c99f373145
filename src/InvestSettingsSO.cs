/*
 * Stores investment settings as an asset and looks up investment items by NPC asset or NPCs by
 * name. Each lookup builds its dictionary from investData on its first call and reuses it
 * afterwards, so later changes to the list are not seen. A lookup with no match falls back to the
 * first entry in investData.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "InvestSettings", menuName = "ScriptableObjects/Investment/Settings")]
public class InvestSettingsSO : ScriptableObject
{
    
    public int loanInstallments;
    public int minLoanRate, maxLoanRate;

    public string investmentInventoryName;
    
    public List<InvestmentItem> investData;
    public MoreMountains.InventoryEngine.InventoryItem referenceItem;

    private Dictionary<NPCInvestSO, InvestmentItem> _investNPCDataMap;
    private Dictionary<string, NPCInvestSO> _investStringDataMap;

    public InvestmentItem GetInvestData(NPCInvestSO npc)
    {
        // The fallback reads investData[0] before any lookup, so an empty list throws on every
        // call.
        InvestmentItem result = investData[0];
        if (_investNPCDataMap == null)
        {
            _investNPCDataMap = new Dictionary<NPCInvestSO, InvestmentItem>();
            foreach (var item in investData)
            {
                // Dictionary.Add throws if two items share the same NPC asset.
                _investNPCDataMap.Add(item.investData.npc, item);
            }
        }
        if (_investNPCDataMap.TryGetValue(npc, out InvestmentItem data)) result = data;
        return result;
    }

    public NPCInvestSO GetInvestData(string npcName)
    {
        NPCInvestSO result = null;
        if(_investStringDataMap == null)
        {
            _investStringDataMap = new Dictionary<string, NPCInvestSO>();
            foreach (var item in investData)
            {
                // Add throws if two NPCs have the same npcName.
                _investStringDataMap.Add(item.investData.npc.npcName, item.investData.npc);
            }
        }
        if (_investStringDataMap.ContainsKey(npcName))
        {
            result = _investStringDataMap[npcName];
        }
        else
        {
            result = investData[0].investData.npc;
        }
        return result;
    }
}
