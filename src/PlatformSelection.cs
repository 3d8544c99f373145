/// <summary>
/// Platform whose cursor offset the minimap raycast uses.
/// </summary>
public enum PlatformSelection
{
    PC,
    Mobile,
    WebGL
}
