/// <summary>
/// Which save indicator the storage icons show.
/// </summary>
public enum StorageIcons
{
    None,
    CloudIcon,
    LocalIcon
}
