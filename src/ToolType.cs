/// <summary>
/// Types of tools
/// </summary>
public enum ToolType
{
    /// <summary>
    /// Values are explicit, so reordering keeps stored numbers.
    /// </summary>
    NAVIGATION = 0,
    BRUSH = 1,
    ERASER = 2,
    PLACEMENT = 3,
    TILE = 4
}
