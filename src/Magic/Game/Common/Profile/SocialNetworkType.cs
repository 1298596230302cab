namespace Magic.Game.Common.Profile
{
	// The social network a profile is linked to (XmlPlayer.SocialNetworkType keeps the number).
	public enum SocialNetworkType
	{
		None = -1,
		Facebook = 2
	}
}
