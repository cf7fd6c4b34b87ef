/// <summary>
/// Exposes the long ID of the march a result refers to.
/// </summary>
public interface IMarchResult
{
    long MarchId { get; }
}
