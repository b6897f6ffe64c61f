/// <summary>
/// What changed in the viewer config when ConfigController raises onConfigChanged.
/// </summary>
public enum Live2DViewerConfigChangeType
{
    ALL,
    MODEL,
    BACKGROUND,
    BGM,
}
