/*
 * Carries build metadata as plain serializable fields with neutral defaults: version name and
 * code, package and product names, paid flag, platform and last update time.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Datas {
	[Serializable]
	public class BuildInfo : MFData {
		public string versionName = "0";
		public string versionCode = "0";
		public string packageName = string.Empty;
		public string productName = string.Empty;
		public bool isPaid = false;
		public string platform = string.Empty;
		public long lastUpdateTime = 0L;

		public BuildInfo() {
		}
	}

}
