namespace F
{
    /// <summary>Feature flags of the gameplay code, switched on by name in the GAME_FEATURES setting.</summary>
    public enum FR
    {
        aif,
    }
}
