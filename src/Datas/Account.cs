/*
 * Holds a user's account record as a serializable data object whose fields use anti-cheat obscured
 * types, so values stay masked in memory while behaving like plain longs, ints and strings. The
 * mode string doubles as a flag list that the two ad checks search.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JsonFx.Json;

namespace Datas {
	[Serializable]
	public class Account :MFData {
		public ObscuredLong id;
		public ObscuredString email = string.Empty;
		public ObscuredString name = string.Empty;
		public ObscuredString server = string.Empty;
		public ObscuredString socialId = string.Empty;
		public ObscuredString socialToken = string.Empty;
		public ObscuredString localCode = string.Empty;
		public ObscuredString iconImageUrl = string.Empty;
		public ObscuredString profileImageUrl = string.Empty;
		public ObscuredString password = string.Empty;
		public ObscuredString deviceType = string.Empty;
		public ObscuredString deviceModel = string.Empty;
		public ObscuredString deviceId = string.Empty;
		public ObscuredString notificationId = string.Empty;
		public ObscuredInt   notificationOn;
		public ObscuredString lastLoginTime;
		public ObscuredInt totalLogin;
		public ObscuredInt debug;
		public ObscuredInt isPaid;
		public ObscuredInt isFirstPaid;
		public ObscuredString versionName = string.Empty;
		public ObscuredString versionCode = string.Empty;
		public ObscuredString mode = string.Empty;

        /// <summary>
        /// JsonFx skips these three fields, so they live only in memory and never travel with the
        /// serialized account.
        /// </summary>
        [JsonIgnore] public ObscuredString oldLastLoginTime;
        [JsonIgnore] public ObscuredString saveData;
        [JsonIgnore] public ObscuredLong playerId;

        /// <summary>
        /// Each flag is matched with its trailing semicolon, so mode "noAdmobAds;noUnityAds;" turns
        /// both checks true, while "noAdmobAds" without the semicolon matches neither.
        /// </summary>
        public bool IsNoAdmobAds() {
			return ((string)mode).Contains("noAdmobAds;");
		}

		public bool IsNoUnityAds() {
			return ((string)mode).Contains("noUnityAds;");
		}
	}
}
