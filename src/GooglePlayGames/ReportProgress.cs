/*
 * Delegate that reports progress for an ID, with success given to a bool callback.
 */
using System;

namespace GooglePlayGames
{
	internal delegate void ReportProgress(string id, double progress,
	                                     Action<bool> callback);
}
