/// <summary>
/// States of the oil lamp carried by the player.
/// </summary>
public enum OilLightStates
{
    None,
    Equiped,
    Using,
    Recharging,
    NoOil,
    Empty,
    Unequipped
}
