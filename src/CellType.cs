/// <summary>
/// Four cell kinds; THUMBNAIL is first, so it is the default value zero.
/// </summary>
public enum CellType
{
    THUMBNAIL,
    MUSIC,
    NULL,
    NONE,
}
