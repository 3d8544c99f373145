/// <summary>
/// Declares shared enums, data structs and small interfaces used across the game, with no behavior
/// of their own. MoneyType supplies the two currencies that LevelCurrencyContextController switches
/// between.
/// </summary>
public enum ActionType { CashIn, CashOut }
public enum Actions {Win, Lose, Get, Open}
public enum AnswerType {Yes, No, None}
/// <summary>
/// Each side is its own bit, so sides combine with |. For example, Left | Top = 1 + 8 = 9, and None
/// (0) means no side.
/// </summary>
[System.Flags]
public enum BackgroundBoundarySide
{
    None = 0,
    Left = 1 << 0,
    Right = 1 << 1,
    Bottom = 1 << 2,
    Top = 1 << 3
}
public enum BankTransactionsTypes {SellInvestment, Invest, InterestRate, Mortgage, Contribute, FarmUpgrade}
public enum BridgeViewType { TopDown, Diagonal, SideView }
public enum CanvasGroupType { HUD, Health, Fuel, TimeCounter, MoneyCounter, OrcMoneyCounter }
public enum ChestActionType { Closed, Open, OpenSave, InventoryFilled }
public enum ColorType { Pink, Black, White, Yellow, Green, Blue }
public enum CreatingKindType { RandomInArea, SinglePoint }
/// <summary>
/// Common has value 0, so default(MoneyType) and any uninitialized field read as Common.
/// LevelCurrencyContextController lets any Orc source override it.
/// </summary>
public enum MoneyType { Common, Orc }
public enum CurrentBaseState { None, SetPrevious, Initialize, Action, Conclude }
public enum DropValueTypes {DropStarted, DroppingUpdated, DropEnded, Percentage}
public enum EnvironmentType
{
    Dev,
    Qa,
    Prod,
    Local
}
public enum FarmTaskState
{
    Locked,
    Available,
    InProgress,
    Completed
}
public enum FarmTaskType
{
    Cosmetic,
    Productive
}
public enum FishingStates { None, Starting, PrepareFishing, ReadyToFish, Fishing, SequenceCompleted, NextSequence, Success, Failed}
public enum GenderVideo { Male, Female }
public enum InvestStates { None, Bought, Sold, Mortgaged }
public enum InvestmentMarketState { Bear, Base, Bull }
public enum KingdomName { SunKingdom, WaterKingdom, EarthKingdom, FireKingdom }
public enum LeanProp
{ position, localPosition, x, y, z, localX, localY, localZ, scale, color }
/// <summary>
/// Holds two separate lists. Nothing in the type ties their lengths together.
/// </summary>
public struct ElementActivateStateData
{
    public SerializableList<bool> elementsStateList;
    public SerializableList<string> elementsStateNames;
}
public struct ElementPositionData
{
    public SerializableList<SerializableVector3> elementsStateList;
    public SerializableList<string> elementsStateNames;
}
/// <summary>
/// This struct and the two after it are marked Serializable, unlike the save-data structs around
/// them, so Unity's serializer can handle their public fields.
/// </summary>
[System.Serializable]
public struct InvestmentEconomyResult
{
    public int expectedGrossReturn;
    public int actualGrossReturn;
    public int contributionReturn;
    public int stableContributionReturn;
    public int exposedContributionReturn;
    public float varianceMultiplier;
    public InvestmentMarketState marketState;
    /// <summary>
    /// Stores the seed alongside the results it produced.
    /// </summary>
    public int randomSeed;
}
[System.Serializable]
public struct InvestmentEconomySpec
{
    public int investMoney;
    public int sellValue;
    public int dailyEarned;
    public int expectedDailyEarned;
    public int maxDailyContribute;
    public int targetTerminalDailyEarned;
    public int contributionMarketExposurePercent;
    public InvestmentMarketState defaultMarketState;
    public int bearMultiplierPercent;
    public int baseMultiplierPercent;
    public int bullMultiplierPercent;
    public int varianceMinPercent;
    public int varianceMaxPercent;
    public int volatilityPercent;
    public int marketRegimeVolatilityPercent;
    public int contributionSellRecoveryPercent;
    public int sellYieldPremiumPercent;
    public int bearSellMultiplierPercent;
    public int baseSellMultiplierPercent;
    public int bullSellMultiplierPercent;
    public int baseToBearChancePercent;
    public int baseToBullChancePercent;
    public int bearToBaseChancePercent;
    public int bullToBaseChancePercent;
    public int initialMarketResilience;
    public int maxMarketResilience;
}
[System.Serializable]
public struct InvestmentEconomyState
{
    public int dailyContribute;
    public InvestmentMarketState marketState;
    public int marketResilience;
    public int randomSeed;
}
public struct InvestStorageData
{
    public SerializableList<InvestDataSave> investData;
}
/// <summary>
/// Explicit public modifiers on interface members are permitted from C# 8 on.
/// </summary>
public interface IAIDecisionMaker
{
    /// <summary>
    /// A settable delegate, exposed alongside a method with a matching name.
    /// </summary>
    public System.Action ActivateDecision { get; set; }
    public void ActivateDecisionMethod();
}
public interface IElementSaver
{
    /// <summary>
    /// T is unconstrained. For a value type, Load receives a copy, so changes made inside an
    /// implementation do not reach the caller's variable.
    /// </summary>
    void Save<T>(T data);
    void Load<T>(T data);
}
public interface IMinimapInsides
{
    void SetActiveInside(bool isActive);
}
public interface ITimeOfDayEventElement
{
    public void TimeofDaySwitch(TimeOfDay timeofDay);
}
public interface ITutorialStep
{
    void Execute();
    /// <summary>
    /// Two independent settable flags, so a step can be complete without being closed, and closed
    /// without being complete.
    /// </summary>
    bool IsComplete { get; set; }
    bool IsClosed { get; set; }
}
