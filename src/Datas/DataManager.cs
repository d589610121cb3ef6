/*
 * Keeps the player save and the server-fed game data for the session, and moves them between
 * obscured prefs, JSON text and the game server. A save serializes the Player to JSON with type
 * hints, writes it under SaveKey plus the account's player id, and posts the same string to the
 * server. Load reads that local copy and the server copy held on the account, keeps one of them,
 * and rebuilds units from it. Rank, rank info, world boss and mail refreshes each replace their
 * collections from a server response and set an update time, and the mail and world boss refreshes
 * use theirs to throttle the next request. Update tracks elapsed play time and the mouse state
 * that holds back delayed saves, and DectectHack sets a flag that turns later Save and
 * SaveWithServer calls into no-ops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using System;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Datas
{
	public class DataManager : Singleton<DataManager>
	{
		/// <summary>
		/// Prefix of the prefs key for the player save; the account's player id is appended, so
		/// each account on a device gets its own entry.
		/// </summary>
		public static string SaveKey = "ID";
		/// <summary>
		/// ClearJsonPath deletes and recreates this folder; LoadJson's fallback loads "Json/" + key
		/// through Resources, which maps to this folder under Assets/Resources.
		/// </summary>
		public static string JsonPath = "Assets/Resources/Json/";

		/// <summary>
		/// Load replaces this with the chosen local or server copy, so a reference kept from before
		/// Load points at the old object.
		/// </summary>
		public Player player = new Player();

		/// <summary>
		/// Only non-event mail goes here; event mail goes to mailEvents, keyed by its rewardType,
		/// and CheckMailEvents removes it once it is no longer live.
		/// </summary>
		public List<MailData> mailDatas = new List<MailData>();
		public Dictionary<string, MailData> mailEvents = new Dictionary<string, MailData>();

		/// <summary>
		/// Recomputed on every logged-in CheckMailEvents from whether a "PotionEvent" key is still
		/// present.
		/// </summary>
		public bool isActivePotionEvent;

		/// <summary>
		/// After UpdateRankInfos this holds exactly one Rank for each type in rankInfos.
		/// </summary>
		public Dictionary<RankInfo.Type, Rank> ranks = new Dictionary<RankInfo.Type, Rank>();
		public Dictionary<RankInfo.Type, RankInfo> rankInfos = new Dictionary<RankInfo.Type, RankInfo>();
		public List<WorldBossInfo> worldBossInfos = new List<WorldBossInfo>();

		/// <summary>
		/// Time of the last successful server save. It starts at startup time, so the first
		/// periodic save comes ten minutes after launch.
		/// </summary>
		public System.DateTime serverSaveDateTime = DateTime.UtcNow;
		public System.DateTime rankUpdateDateTime = DateTime.MinValue;
		public System.DateTime rankInfosUpdateDateTime = DateTime.MinValue;
		/// <summary>
		/// MinValue makes the first UpdateMailDatas call always send a request, whatever the
		/// interval.
		/// </summary>
		public System.DateTime mailUpdateDateTime = DateTime.MinValue;
        /// <summary>
        /// Same role as mailUpdateDateTime for UpdateWorldBossDatas.
        /// </summary>
        public System.DateTime worldBossUpdateDateTime = DateTime.MinValue;

        /// <summary>
        /// Meant to be called repeatedly. A failed save leaves serverSaveDateTime unchanged, so the
        /// next call tries again. Example: last success at 12:00, a call at 12:09 only checks
        /// events, and a call at 12:10:30 saves.
        /// </summary>
        public void CheckServerTimeAndSave()
        {
            if (Singleton<AccountManager>.Instance.isLogin)
            {
                CheckMailEvents();

                if (serverSaveDateTime.AddMinutes(10) < System.DateTime.UtcNow)
                {
                    DataManager.Instance.SaveWithServer(false);
                }
            }
        }

        public void CheckMailEvents()
        {
            if (Singleton<AccountManager>.Instance.isLogin)
            {
                // Removing from a Dictionary while enumerating it throws, so the loop walks a copy
                // of the keys.
                List<string> eventKeys = new List<string>(mailEvents.Keys);
                foreach (string key in eventKeys)
                {
                    if (mailEvents[key].IsLive() == false)
                    {
                        mailEvents.Remove(key);

                        // Raised once for each expired event that is removed.
                        Player.UpdatedMailEvent();
                    }
                }

                isActivePotionEvent = DataManager.Instance.mailEvents.ContainsKey("PotionEvent");
                if (isActivePotionEvent)
                {
                    // The remaining time is compared with exactly zero after the cast, so any tiny
                    // leftover blocks that branch unless IsActivePotion(false) returns true.
                    if ((float)Player.main.superPotionRemainTime == 0.0f ||
                        SceneSingleton<WorldManager>.Instance.IsActivePotion(false))
                    {
                        SceneSingleton<WorldManager>.Instance.AddSuperPotion(1.0f, true);
                    }
                }
            }
        }

		private Coroutine saveDelayCoroutine;
        /// <summary>
        /// Once set by a delayed save request, this stays true even if later calls pass false; only
        /// SaveWithServer clears it, and it then forces a retrying save.
        /// </summary>
        private bool needRetrySaveDelay = false;

		public void StopSaveServerDelay()
		{
			if (saveDelayCoroutine != null)
				StopCoroutine(saveDelayCoroutine);
			saveDelayCoroutine = null;
		}

		/// <summary>
		/// Debounces saves: each call restarts the 2-second timer, so a burst of calls produces one
		/// save 2 seconds after the last call.
		/// </summary>
		public void SaveWithServerDelay(bool needRetry = false)
		{
            if (needRetry)
            {
                needRetrySaveDelay = needRetry;
            }

			StopSaveServerDelay();
			saveDelayCoroutine = StartCoroutine(SaveServerDelay(2.0f));
		}

        private IEnumerator SaveServerDelay(float delay)
		{
			yield return new WaitForSeconds(delay);

			// After the delay, this polls every 0.2 s and saves only while the left button is not
			// held.
			while(true)
			{
				if(mouseButtonDown == false)
				{
					DataManager.Instance.SaveWithServer(needRetrySaveDelay);
					break;
				}
				
				yield return new WaitForSeconds(0.2f);
			}

			saveDelayCoroutine = null;
		}

		/// <summary>
		/// Set on the frame button 0 goes down and cleared on the frame it comes up, in Update.
		/// </summary>
		private bool mouseButtonDown = false;

		/// <summary>
		/// Only the server-fed lists are cleared; player, mailEvents and the update timestamps are
		/// kept, so the refresh intervals still apply afterwards.
		/// </summary>
		public void Reset()
		{
            mailDatas.Clear();
            rankInfos.Clear();
            ranks.Clear();
            worldBossInfos.Clear();
        }

		/// <summary>
		/// The "__type" hint and CustomConverter must match ConvertJsonToData's reader settings, or
		/// typed objects will not deserialize back to their concrete classes.
		/// </summary>
		static public string ConvertDataToJson(object data)
		{
			JsonWriterSettings jsonSettings = new JsonWriterSettings();
			jsonSettings.TypeHintName = "__type";
			jsonSettings.PrettyPrint = true;
			if(GameManager.isDebug == true)
				jsonSettings.DebugMode = true;

			jsonSettings.AddTypeConverter(new CustomConverter());

			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb, jsonSettings);

			writer.Write(data);

			return sb.ToString();
		}

		/// <summary>
		/// Writes to prefs without calling ObscuredPrefs.Save, so persistence to disk depends on a
		/// later Save call.
		/// </summary>
		static public string SaveData(string saveName, object data)
		{
			string saveData = ConvertDataToJson(data);

			// Save
			ObscuredPrefs.SetString(saveName, saveData);

			return saveData;
		}

        /// <summary>
        /// Nothing in this class resets this, so after DectectHack no save runs for the rest of the
        /// session.
        /// </summary>
        private ObscuredBool ignoreSave = false;
        public void DectectHack()
        {
            ObscuredPrefs.DeleteAll();
            ObscuredPrefs.Save();

            ignoreSave = true;
        }

		/// <summary>
		/// Returns an empty string when saves are blocked; otherwise it returns the plain JSON that
		/// was written to prefs.
		/// </summary>
		public string Save()
		{
            if(ignoreSave == true)
            {
                return string.Empty;
            }

			player.SendSaveLog();
			// The unit id counter is stored in the save, so Load can compare progress and
			// InitUnits can restore the counter.
			player.lastCreatedId = Unit.lastCreatedId;
			player.deviceDateTime = DateTime.UtcNow;
			string saveData = SaveJson(SaveKey + AccountManager.Instance.account.playerId, player);
			ObscuredPrefs.Save();

			GameManager.DebugLog("Save Data Length : " + saveData.Length + " Id:" + AccountManager.Instance.account.playerId);

			return saveData;
		}

		/// <summary>
		/// Retry is forced when a delayed save asked for it or more than five logs are pending; for
		/// example, six logs with retry=false still retries. With retry, a loading panel is shown,
		/// and a failure pauses time and opens a popup that resends with the same arguments.
		/// Without retry, a failure only leaves serverSaveDateTime unchanged.
		/// </summary>
		public void SaveWithServer(bool retry = false, System.Action SuccessAction = null)
		{
            if(ignoreSave == true)
            {
                return;
            }

			StopSaveServerDelay();

            if (needRetrySaveDelay || player.logs.Count > 5)
            {
                retry = true;
                needRetrySaveDelay = false;
            }

			// The local save runs before the request, so prefs hold the new data even when the
			// server call fails.
			string saveData = Save();

            if(retry == true)
                PrefabSingleton<LoadingPanel>.Instance.StartProcess();

			var data = new Dictionary<string, object>();
            data["saveData"] = saveData;
            data["lastLoginTime"] = AccountManager.Instance.account.lastLoginTime;

			Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "save_player_v2.php", data, (networkData)=>{
				if((int)networkData.errorCode == 0)
                {
                    bool updatedLog = System.Convert.ToBoolean(networkData.items["updatedLog"]);
                    // 성공하면 로그 지우기
                    if(updatedLog == true)
                    {
                        // The server reports the id up to which it stored logs, and RemoveLog
                        // drops those from the player.
                        long lastCreatedId = System.Convert.ToInt32(networkData.items["lastCreatedId"]);
                        player.RemoveLog(lastCreatedId);
                    }

                    serverSaveDateTime = System.DateTime.UtcNow;

                    if (SuccessAction != null)
                        SuccessAction();
				}
                else
                {
                    if (retry)
                    {
                        GameManager.TimePause();
                        Singleton<GameManager>.Instance.ShowNetworkRetryPopup(()=>{
                            SaveWithServer(retry, SuccessAction);
                            GameManager.TimeResume();
                        });
                    }
                }

                // StartProcess ran only when retry was set, so EndProcess is paired under the same
                // condition.
                if (retry)
                {
                    PrefabSingleton<LoadingPanel>.Instance.EndProcess();
                }
            });
		}

		/// <summary>
		/// Checks server reachability with get_time first. PaidAction runs and the retrying save is
		/// sent only when that check returns 0; otherwise a network popup is shown and PaidAction
		/// is skipped.
		/// </summary>
		public void SaveWithServerRetry(System.Action PaidAction, System.Action SuccessAction = null)
		{
			PrefabSingleton<LoadingPanel>.Instance.StartProcess();
			UpdateTime((errorCode) => {
				if(errorCode == 0)
				{
					PaidAction();

					SaveWithServer(true, SuccessAction);
				}
				else
				{
					Singleton<GameManager>.Instance.ShowNetworkPopup();
				}

				PrefabSingleton<LoadingPanel>.Instance.EndProcess();
			});
		}

		/// <summary>
		/// CompletedAction gets the error code on both success and failure; the rank is updated
		/// only on 0.
		/// </summary>
		public void UploadRank(Rank rank, string process, decimal point = 0, System.Action<int> CompletedAction = null)
		{
			rank.PrepareToServer();

            PrefabSingleton<LoadingPanel>.Instance.StartProcess();

			var data = new Dictionary<string, object>();
			data["rank"] = ConvertDataToJson(rank);
			data["process"] = process;
			data["point"] = point;

			Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_rank_v6.php", data, (networkData)=>{
				if((int)networkData.errorCode == 0)
				{
					//시즌이 변경 되었을수도 있으니 새로 받은 데이터로 적용
					Rank newRank = (Rank)networkData.items["rank"];

					// Fields are copied into the existing object instead of replacing it, so
					// references already held elsewhere see the server values, and local heroes
					// and equips are kept.
					rank.previousRanks = newRank.previousRanks;
					rank.rank = newRank.rank;
					rank.rankRate = newRank.rankRate;
					rank.point = newRank.point;
					rank.floor = newRank.floor;
					rank.battle = newRank.battle;
					rank.winStreak = newRank.winStreak;
					rank.win = newRank.win;
					rank.lose = newRank.lose;

					rank.InitFromServer();
					rankUpdateDateTime = System.DateTime.UtcNow;

					Player.UpdatedRankEvent();
                }

				if(CompletedAction != null)
					CompletedAction((int)networkData.errorCode);

                PrefabSingleton<LoadingPanel>.Instance.EndProcess();
            });
		}

		public void UpdateRankInfos()
		{
			PrefabSingleton<LoadingPanel>.Instance.StartProcess();

			Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_rankInfos_v4.php", new Dictionary<string, object>(), (networkData)=>{
				if((int)networkData.errorCode == 0)
				{
					rankInfos.Clear();
					// The old ranks are copied before clearing so that heroes and equips of
					// already-known types can be carried into the new Rank objects.
					var oldRanks = new Dictionary<RankInfo.Type, Rank>(ranks);
					ranks.Clear();

					// rankInfos
					object[] rankInfoItems = (object[])networkData.items["rankInfos"];
					if(rankInfoItems.Length > 0)
					{
						List<RankInfo> datas = new List<RankInfo>((RankInfo[])networkData.items["rankInfos"]);
						foreach(var data in datas)
						{
							data.InitFromServer();
							rankInfos[data.type] = data;
						}
					}

					// ranks
					object[] rankItems = (object[])networkData.items["ranks"];
					if(rankItems.Length > 0)
					{
						List<Rank> datas = new List<Rank>((Rank[])networkData.items["ranks"]);
						foreach(var data in datas)
						{
							// A server rank whose type has no RankInfo is dropped.
							if(Singleton<DataManager>.Instance.rankInfos.ContainsKey(data.type) == false)
							{
								continue;
							}

							ranks[data.type] = data;
							if(oldRanks.ContainsKey(data.type))
							{
								var rank = oldRanks[data.type];
								// 이미 등록된 경우네느 Hero를 유지 한다.
								rank.PrepareToServer();
								data.heroes = rank.heroes;
								data.equips = rank.equips;
							}

							data.InitFromServer();
						}
					}

					// ranks Empty data
					foreach(var rankInfoDataPair in rankInfos)
					{
						if(ranks.Keys.Contains(rankInfoDataPair.Key) == false)
						{
							ranks[rankInfoDataPair.Key] = Rank.Create(rankInfoDataPair.Value);
						}
					}

					rankInfosUpdateDateTime = System.DateTime.UtcNow;

					Player.UpdatedRankEvent();
                }

				PrefabSingleton<LoadingPanel>.Instance.EndProcess();
			}, true);
		}

        /// <summary>
        /// Only reports the error code; nothing from the response is stored.
        /// </summary>
        public void UpdateTime(System.Action<int> completedAction = null)
		{
			Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_time.php", new Dictionary<string, object>(), (networkData)=>{
				if(completedAction != null)
					completedAction((int)networkData.errorCode);
			}, true);
		}

        /// <summary>
        /// Example with the default 10: last update 09:55, a call at 10:04 gets an immediate
        /// Success with no request, and a call at 10:06 sends one. A failed request leaves the
        /// timestamp unchanged, so the next call requests again.
        /// </summary>
        public void UpdateWorldBossDatas(int updateIntervalMin = 10, System.Action<int> completedAction = null)
		{
            // 일정시간 마다 갱신
            if (worldBossUpdateDateTime.AddMinutes(updateIntervalMin) < DateTime.UtcNow)
            {
                Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_world_boss_infos.php", new Dictionary<string, object>(), (networkData) => {
                    if ((int)networkData.errorCode == 0)
                    {
                        worldBossInfos.Clear();

                        object[] worldBossInfoItems = (object[])networkData.items["worldBossInfos"];
                        if (worldBossInfoItems.Length > 0)
                        {
                            List<WorldBossInfo> items = new List<WorldBossInfo>((WorldBossInfo[])networkData.items["worldBossInfos"]);
                            foreach (var item in items)
                            {
                                // Times are converted to UTC so they compare correctly with
                                // DateTime.UtcNow elsewhere.
                                item.completedTime = item.completedTime.ToUniversalTime();
                                item.startTime = item.startTime.ToUniversalTime();
                                item.endTime = item.endTime.ToUniversalTime();
                                worldBossInfos.Add(item);
                            }
                        }

                        object[] worldBossRankItems = (object[])networkData.items["worldBossRanks"];
                        if (worldBossRankItems.Length > 0)
                        {
                            List<WorldBossRank> items = new List<WorldBossRank>((WorldBossRank[])networkData.items["worldBossRanks"]);
                            foreach (var item in items)
                            {
                                // Each rank is attached to the info with the matching id; a rank
                                // with no matching info is ignored.
                                foreach(var worldBoss in worldBossInfos)
                                {
                                    if(worldBoss.id == item.infoId)
                                    {
                                        worldBoss.worldBossRank = item;
                                    }
                                }
                            }
                        }

                        worldBossUpdateDateTime = DateTime.UtcNow;

                        Player.UpdatedWorldBossEvent();
                    }

                    if (completedAction != null)
                        completedAction((int)networkData.errorCode);
                });
            }
            else
            {
                if (completedAction != null)
                    completedAction((int)NetworkData.ErrorCode.Success);
            }
        }

        /// <summary>
        /// Works like UpdateWorldBossDatas but defaults to 5 minutes; both mail collections are
        /// replaced only on a successful response.
        /// </summary>
        public void UpdateMailDatas(int updateIntervalMin = 5, System.Action<int> completedAction = null)
		{
            // 일정시간 마다 갱신
            if (mailUpdateDateTime.AddMinutes(updateIntervalMin) < DateTime.UtcNow)
            {
                Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_mail_v2.php", new Dictionary<string, object>(), (networkData) => {
                    if ((int)networkData.errorCode == 0)
                    {
                        mailEvents.Clear();
                        mailDatas.Clear();

                        object[] mailItems = (object[])networkData.items["mailDatas"];
                        if (mailItems.Length > 0)
                        {
                            List<MailData> datas = new List<MailData>((MailData[])networkData.items["mailDatas"]);
                            
                            foreach (var data in datas)
                            {
                                data.createdTime = data.createdTime.ToUniversalTime();
                                data.endTime = data.endTime.ToUniversalTime();
                                if (data.IsEvent() == false)
                                {
                                    mailDatas.Add(data);
                                }
                                else
                                {
                                    // Event mail is keyed by rewardType, so two live event mails
                                    // with the same rewardType make Add throw inside this
                                    // callback.
                                    mailEvents.Add((string)data.rewardType, data);
                                }
                            }

                            // Prunes already-expired events at once and recomputes the
                            // potion-event flag from the new set.
                            CheckMailEvents();
                        }

                        mailUpdateDateTime = DateTime.UtcNow;

                        Player.UpdatedMailEvent();
                    }

                    if (completedAction != null)
                        completedAction((int)networkData.errorCode);
                });
            }
            else
            {
                if (completedAction != null)
                    completedAction((int)NetworkData.ErrorCode.Success);
            }
        }

		/// <summary>
		/// A null or empty string gives default(T), which is null for class types, instead of a
		/// parse.
		/// </summary>
		static public T ConvertJsonToData<T>(string saveJson)
        {
            if (saveJson == null || saveJson.Length == 0)
                return default(T);

            var jsonSettings = new JsonReaderSettings();
            jsonSettings.TypeHintName = "__type";
            jsonSettings.AddTypeConverter(new CustomConverter());

            JsonReader reader = new JsonReader(saveJson, jsonSettings);

            return reader.Deserialize<T>();
		}

		static public T LoadData<T>(string saveName)
		{
			string saveJson = ObscuredPrefs.GetString(saveName);
			
			return ConvertJsonToData<T>(saveJson);
		}

		public Dictionary<string, CreatureBase> creatureBases = new Dictionary<string, CreatureBase>();
		public List<CreatureBase> monsterBases = new List<CreatureBase>();
        public Dictionary<string, EquipBase> equipBases = new Dictionary<string, EquipBase>();
		public Dictionary<int, NameBase> maleNameBases = new Dictionary<int, NameBase>();
		public Dictionary<int, NameBase> femaleNameBases = new Dictionary<int, NameBase>();
        public Dictionary<string, SkillBase> skillBases = new Dictionary<string, SkillBase>();

		public Dictionary<string, UpgradeBase> upgradeBases = new Dictionary<string, UpgradeBase>();

        public Dictionary<string, UpgradeBase> upgradeProgressBases = new Dictionary<string, UpgradeBase>();

        public List<TipBase> tipBases = new List<TipBase>();

		/// <summary>
		/// Restores the global unit id counter from the loaded player after the Merge reset; any
		/// exception is logged and reported as false.
		/// </summary>
		public bool InitUnits()
		{
			try
			{
				player.ResetDatas(Player.ResetBaseType.Merge);
				Unit.lastCreatedId = player.lastCreatedId;
			}
			catch(System.Exception e)
			{
				GameManager.DebugLog("InitUnits Error : " + e);

				return false;
			}

			return true;
		}
		
		public bool Load(out bool isLocalData)
		{
			Player localPlayer = null;
			Player serverPlayer = null;
			isLocalData = true;

			try
			{
				localPlayer = LoadJson<Player>(SaveKey + AccountManager.Instance.account.playerId);

				if(localPlayer != null)
				{
                    // The local copy is discarded when its lastLoginTime matches neither the
                    // account's old nor its current login time, when it has no dataVersion, or
                    // when VerifyProperties fails.
                    if(localPlayer.lastLoginTime != AccountManager.Instance.account.oldLastLoginTime &&
                        localPlayer.lastLoginTime != AccountManager.Instance.account.lastLoginTime)
                    {
                        localPlayer = null;
                    }
                    else if (localPlayer.dataVersion == null || localPlayer.dataVersion == string.Empty)
					{
						localPlayer = null;
					}
					else
					{
						if(localPlayer.VerifyProperties() == false)
						{
							localPlayer = null;
						}
					}
				}
			}
			catch(System.Exception e)
			{
				GameManager.DebugLog("Local Data Load Error ex:" + e);

				localPlayer = null;
            }

			try
			{
				serverPlayer = ConvertJsonToData<Player>(AccountManager.Instance.account.saveData);

				if(serverPlayer != null)
				{
					serverPlayer.LockProperties();
				}
			}
			catch(System.Exception e)
			{
				GameManager.DebugLog("Server Data Load Error ex:" + e);

				serverPlayer = null;
			}

			if(localPlayer != null && serverPlayer != null)
			{
				// The server copy wins if overwrite is set, if its lastCreatedId is not smaller,
				// or if its elapsed time is within 0.0001 s of the local one or above it. Example:
				// local 500 s with id 40, server 480 s with id 39 and overwrite 0, so the local
				// copy wins.
				if(serverPlayer.overwrite > 0 ||
                    serverPlayer.lastCreatedId >= localPlayer.lastCreatedId ||
                    serverPlayer.realElapsedTime >= localPlayer.realElapsedTime - 0.0001)
                    {
                        player = serverPlayer;
                    }
				else
                {
                    player = localPlayer;
                }
			}
			else if(localPlayer != null && serverPlayer == null)
			{
				player = localPlayer;
			}
			else if(localPlayer == null && serverPlayer != null)
			{
				player = serverPlayer;
			}
            else
            {
                return false;
            }

            // Reference comparison decides which source was chosen.
            if(player == localPlayer)
            {
                isLocalData = true;
                GameManager.DebugLog("Load Local Data Id:" + AccountManager.Instance.account.playerId);
            }
            else
            {
                isLocalData = false;
                GameManager.DebugLog("Load Server Data Id:" + AccountManager.Instance.account.playerId);
            }


			// InitUnits is tried a second time; if only the second attempt succeeds, a message box
			// is shown and loading continues.
			if(InitUnits() == false)
			{
				if(InitUnits() == false)
				{
					return false;
				}

				MFMsgBox.Show(Localization.Format("세이브 데이터에 심각한 오류가 발견되어 오류를 복구하였습니다"), string.Empty, null);
			}

            // Clears the server save string so it is not parsed again.
            AccountManager.Instance.account.saveData = null;
            return true;
		}

		/// <summary>
		/// Builds fresh data with AllReplace and saves it to prefs and the server at once.
		/// </summary>
		public void NewGame()
		{
			player.ResetDatas(Player.ResetBaseType.AllReplace);

			SaveWithServer(false);
		}

		public void ReturnAndSave()
		{
			player.ResetDatas(Player.ResetBaseType.Return);

			SaveWithServer(false);
		}

        void Update()
		{
			// Accumulates per-frame time into the player, which Load later compares through
			// realElapsedTime.
			player.AddElapsedTime(Time.deltaTime);

			if(Input.GetMouseButtonDown(0))
				mouseButtonDown = true;
			else if(Input.GetMouseButtonUp(0))
				mouseButtonDown = false;
		}

		/// <summary>
		/// Deletes the folder recursively, then recreates it empty.
		/// </summary>
		public static void ClearJsonPath()
		{
			if(Directory.Exists(JsonPath))
			{				
				Directory.Delete(JsonPath, true);
			}

			Directory.CreateDirectory(JsonPath);
		}

		public static void DeleteJson(string key)
		{
		}

		/// <summary>
		/// Returns the plain JSON even when the stored string is encrypted with encryptKey.
		/// </summary>
		public static string SaveJson(string key, object data, string encryptKey = null, bool toFile = false)
		{
			string outputStr = string.Empty;
			string jsonData = ConvertDataToJson(data);

			if(encryptKey != null)
			{
				outputStr = Security.AES_encrypt(jsonData, encryptKey);
			}
			else
			{
				outputStr = jsonData;
			}

			if(toFile == true)
			{
			}
			else
			{
				ObscuredPrefs.SetString(key, outputStr);
			}
			
			return jsonData;
		}

		/// <summary>
		/// Reads prefs first and falls back to a bundled TextAsset at "Json/" + key. The result is
		/// decrypted only when encryptKey is given, and missing data returns default(T).
		/// </summary>
		public static T LoadJson<T>(string key, string encryptKey = null)
		{
			string prefsString = ObscuredPrefs.GetString(key, string.Empty);
			string jsonData = string.Empty;
			
			if(prefsString == string.Empty)
			{
				TextAsset textAsset = Resources.Load<TextAsset>("Json/" + key);
				if(textAsset != null)
					prefsString = textAsset.text;
			}

			if(prefsString.Length > 0)
			{
				if(encryptKey != null)
				{
					jsonData = Security.AES_decrypt(prefsString, encryptKey);
				}
				else
				{
					jsonData = prefsString;
				}

				return ConvertJsonToData<T>(jsonData);
			}
			else
			{
				return default(T);
			}
		}
	}
}
