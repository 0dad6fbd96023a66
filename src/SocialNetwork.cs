/// <summary>The social networks a player's profile can be linked to (XmlPlayer.SocialNetworkType).</summary>
public static class SocialNetwork
{
    public static class TYPE
    {
        public const int SOCIAL_NETWORK_TYPE_FACEBOOK = 1;
    }
}
