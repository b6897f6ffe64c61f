/// <summary>
/// Contract for implementers that expose a name and an id as strings.
/// </summary>
public interface ICubismViewerTooltipName
{
    string GetName();
    string GetId();
}
