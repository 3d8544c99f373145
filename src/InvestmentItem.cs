using UnityEngine;
using MoreMountains.InventoryEngine;

 /// <summary> This is the inventory item of the investment
 /// Create a new item via Create>MoreMountains>InventoryEngine>Investment
 /// It's a basic item, for now that's all there is too it.
 /// </summary>
[CreateAssetMenu(fileName = "InvestItem", menuName = "MoreMountains/InventoryEngine/Investment", order = 5)]
public class InvestmentItem : InventoryItem
{
    /// <summary>
    /// Holds the investment configuration carried by this inventory asset.
    /// </summary>
    public InvestData investData;
}
