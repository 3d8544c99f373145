/// <summary>
/// Sprite groups an outfit replaces. Idle, Run and DamageDead are required (OutfitSpriteGroupRules).
/// </summary>
public enum OutfitSpriteGroupId
{
    Idle,
    Run,
    DamageDead
}
