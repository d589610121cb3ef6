/*
 * Account token access: email read directly or by callback, an access token, and an ID token by
 * callback.
 */
using System;

namespace GooglePlayGames
{
	internal interface TokenClient
	{
		string GetEmail();

		void GetEmail(Action<BasicApi.CommonStatusCodes, string> callback);

		string GetAccessToken();

		void GetIdToken(string serverClientId, Action<string> idTokenCallback);
		void SetRationale(string rationale);
		
	}
}
