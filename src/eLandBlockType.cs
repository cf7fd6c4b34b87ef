/// <summary>
/// Enum with two values, Region and Territory.
/// </summary>
public enum eLandBlockType
{
    Region,
    Territory
}
