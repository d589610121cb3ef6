namespace GooglePlayGames.BasicApi.Events {

    /// <summary>
    /// The visibility of events in games UI such as leaderboards, achievements, etc.
    /// </summary>
	public enum EventVisibility
	{
        /// <summary>
        /// Event has been recieved but user has not yet accepted.
        /// </summary>
		Hidden = 1,

        /// <summary>
        /// Event has been recieved and user has accepted.
        /// </summary>
		Revealed = 2
	}
}
