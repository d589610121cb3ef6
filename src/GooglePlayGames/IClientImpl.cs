/*
 * Internal platform factory that builds the configuration and a token client, and fetches player
 * stats through a status-and-stats callback.
 */
using GooglePlayGames.Native.PInvoke;
using System;

namespace GooglePlayGames
{
    internal interface IClientImpl {

        PlatformConfiguration CreatePlatformConfiguration();

         TokenClient CreateTokenClient(string playerId, bool reset);

        void GetPlayerStats(IntPtr apiClientPtr,
            Action<BasicApi.CommonStatusCodes, BasicApi.PlayerStats> callback);
    }
}
