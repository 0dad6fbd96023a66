public static partial class Magic_Application
{
    /// <summary>
    /// Looked up through State.AppManager on each read, not cached here.
    /// </summary>
    public static DlcManager DlcManager
    {
        get { return State.AppManager<DlcManager>(); }
    }
}
