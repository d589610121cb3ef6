/*
 * Result of a stats load, carrying a Status plus the loaded PlayerStats.
 */
using Com.Google.Android.Gms.Common.Api;

namespace Com.Google.Android.Gms.Games.Stats
{
	public interface Stats_LoadPlayerStatsResult: Result
	{
		PlayerStats getPlayerStats();
		
	}
	
}
