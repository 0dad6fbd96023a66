public partial class State
{
    /// <summary>A state's service may be used while it is shown; a closed or removed one refuses.</summary>
    public virtual bool isUsageAllowed()
    {
        return enabled;
    }
}
