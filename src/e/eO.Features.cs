namespace e
{
    public static partial class eO
    {
        public static bool A(F.FR flag)
        {
            return GameEnvironment.IsFeatureEnabled(flag.ToString());
        }
    }
}
