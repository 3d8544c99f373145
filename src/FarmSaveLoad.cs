/*
 * Serializable save records for one farm property: whether it is owned, its daily yield, the last
 * yield day, maintenance debt, and its completed, in-progress and debt-carrying tasks.
 */
using MoreMountains.Tools;
using System.Collections.Generic;

[System.Serializable]
public class FarmTaskInProgress
{
    public string taskId;
    public int daysRemaining;
}

[System.Serializable]
public class FarmTaskDebtSave
{
    public string taskId;
    public int principal;
    public int remainingBalance;
    public int dailyInstallment;
    public int installmentsRemaining;
    public int missedPayments;
    public int daysActive;
}

[System.Serializable]
public class FarmDataSave
{
    public bool isOwned;
    public int currentDailyYield;
    public int lastYieldDay = -1;
    public int unpaidMaintenanceDebt;
    /// <summary>
    /// A new record starts with empty lists, but saved data can still leave them null, which is why
    /// FarmDialogueLuaBridge checks completedTaskIds before use.
    /// </summary>
    public List<string> completedTaskIds = new List<string>();
    public List<FarmTaskInProgress> inProgressTasks = new List<FarmTaskInProgress>();
    public List<FarmTaskDebtSave> activeTaskDebts = new List<FarmTaskDebtSave>();
}
