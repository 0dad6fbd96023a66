/// <summary>The kind of platform the game runs on.</summary>
public enum MagicPlatform
{
    MOBILE,
}
