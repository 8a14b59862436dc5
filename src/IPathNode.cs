/// <summary>
/// A node of the path search: whether it may be walked.
/// </summary>
public interface IPathNode
{
    bool IsWalkable();
}
