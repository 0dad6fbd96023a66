/// <summary>Progress values kept locally and synchronised with the server.</summary>
public partial class XmlDictServerSync
{
    /// <summary>How a local value and the server's are merged; Undefined when no policy is set.</summary>
    public enum MergePolicy
    {
        Undefined,
        Max,
        Add,
        Replace,
    }
}
