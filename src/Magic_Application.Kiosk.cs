public static partial class Magic_Application
{
    /// <summary>Runs as a kiosk installation (the setting GAME_KIOSK).</summary>
    public static bool BsKioskMode
    {
        get { return GameEnvironment.KioskMode; }
    }
}
