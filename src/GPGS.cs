/// <summary>
/// Static string constants for Google Play Games achievement and leaderboard IDs, split across two
/// classes.
/// </summary>
public static class GPGSIds
{
	public const string achievement_ = "ACHIEVEMENT_ID_PLACEHOLDER_1";
}

public static class GPGS
{
	public const string leaderboard__ = "LEADERBOARD_ID_PLACEHOLDER_1";
	public const string achievement_ = "ACHIEVEMENT_ID_PLACEHOLDER_2";
	public const string leaderboard_pvp_ = "LEADERBOARD_ID_PLACEHOLDER_2";
	public const string achievement__ = "ACHIEVEMENT_ID_PLACEHOLDER_3";
}
