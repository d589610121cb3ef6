/*
 * Enums for leaderboard queries: where results start, which time span and which player collection.
 * Every value starts at one, so zero, the default of an unset field, matches no named member.
 */
namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Specifies what score/rank to start with when retrieving information
    /// about leaderboards and submitting scores.
    /// </summary>
    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2,
    }

    /// <summary>
    /// Specifies leaderboards and achievements scopes.
    /// </summary>
    public enum LeaderboardTimeSpan
    {
        Daily = 1,
        Weekly = 2,
        AllTime = 3
    }
    /// <summary>
    /// Specifies leaderboards and achievements collections.
    /// </summary>
    public enum LeaderboardCollection
    {
        Public = 1,
        Social = 2
    }

}
