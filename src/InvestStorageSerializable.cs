/*
 * Holds the saved investment records and the total invested amount, and converts to and from the
 * plain InvestStorageSave snapshot. ToSaveData and FromSaveData form the round trip: the snapshot
 * carries a list and an int, and loading rebuilds a fresh instance from them.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class InvestStorageSerializable
{
    SerializableList<InvestDataSave> _investData;
    int _totalInvestment;

    public InvestStorageSerializable()
    {
        _investData = new SerializableList<InvestDataSave>();
    }

    public List<InvestDataSave> InvestData => _investData.GetList();
    public int TotalInvestment => _totalInvestment;

    /// <summary>
    /// Rebuilds the list wrapper if it is null before clearing, so a reset works even when the
    /// wrapper was never built. The total drops to 0 along with the records.
    /// </summary>
    public void RestartData()
    {
        if (_investData == null)
        {
            _investData = new SerializableList<InvestDataSave>();
        }

        _investData.GetList().Clear();
        _totalInvestment = 0;
    }

    public void AddToData(List<InvestDataSave> data)
    {
        foreach (var item in data)
        {
            _investData.AddToList(item);
        }
    }

    public void AddSingleData(InvestDataSave data)
    {
        _investData.AddToList(data);
    }

    public void SetTotalInvestment(int totalInvest)
    {
        _totalInvestment = totalInvest;
    }

    /// <summary>
    /// The snapshot gets its own new list built from the stored records, so adding to or clearing
    /// this storage afterwards does not change the snapshot's list.
    /// </summary>
    public InvestStorageSave ToSaveData()
    {
        return new InvestStorageSave
        {
            investData = new List<InvestDataSave>(_investData.GetList()),
            totalInvestment = _totalInvestment
        };
    }

    public static InvestStorageSerializable FromSaveData(InvestStorageSave save)
    { 
        var investStorage = new InvestStorageSerializable();
        investStorage.SetTotalInvestment(save.totalInvestment);
        investStorage.AddToData(save.investData);
        return investStorage;
    }
}

[System.Serializable]
public class InvestStorageSave
{
    public List<InvestDataSave> investData = new List<InvestDataSave>();
    public int totalInvestment;
}
