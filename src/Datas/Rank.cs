/*
 * Holds one player's leaderboard entry for a ranking mode, together with the hero and equipment
 * snapshot it was ranked with. Entries built on the client come from Create, which deep-copies the
 * player's heroes and then filters them and rebuilds equipment through VerifyAndRebuidPlayerRank.
 * Entries received from the server go through InitFromServer, which unpacks the JSON text fields
 * into the ignored lists. PrepareToServer packs those lists back into the text fields, so it has
 * to run before an entry is sent. Both build paths end in CalculatePoints, which totals hero
 * offensive and defensive points onto the entry.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using UnityEngine.UI;

namespace Datas
{
	[System.Serializable]
	public class Rank : MFData
	{
		public RankInfo.Type type;
		public ObscuredInt num;
		public ObscuredLong accountId;
		public ObscuredLong playerId;
		public ObscuredString server;
		public ObscuredString userName;
		public ObscuredInt isIgnore;
		public ObscuredInt rank;
		public ObscuredFloat rankRate;
		public ObscuredInt floor;
		public ObscuredInt point;
		public ObscuredInt battle;
		public ObscuredInt win;
		public ObscuredInt lose;
		public ObscuredInt winStreak;
		public ObscuredString heroes;
		public ObscuredString equips;
		public ObscuredString previousRanks;
		public System.DateTime saveTime;
		public ObscuredDouble offensivePoint;
		public ObscuredDouble defencePoint;

		/// <summary>
		/// JsonIgnore fields are client-side working state; heroes, equips and previousRanks carry
		/// the same data as JSON text.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		public bool isServerData = false;
		[JsonFx.Json.JsonIgnore]
		public List<Creature> heroList = new List<Creature>();
		[JsonFx.Json.JsonIgnore]
		public List<Equip> equipList = new List<Equip>();
		[JsonFx.Json.JsonIgnore]
		public List<ObscuredInt> previousRankList = new List<ObscuredInt>();

		public Rank()
		{
		}

		/// <summary>
		/// Expects heroes, equips and previousRanks to hold JSON text. heroList and equipList are
		/// replaced only when the parsed arrays are non-empty, so an empty array leaves their
		/// earlier contents in place. Equipment is initialised before heroes because each hero then
		/// takes its equipment from equipList.
		/// </summary>
		public void InitFromServer()
		{
			this.isServerData = true;

			this.isIgnore = Player.main.isIgnoreRank;

			this.saveTime = this.saveTime.ToUniversalTime();

			Creature[] heroes = DataManager.ConvertJsonToData<Creature[]>(this.heroes);
			if (heroes.Length > 0)
				this.heroList = new List<Creature>(heroes);
			Equip[] equips = DataManager.ConvertJsonToData<Equip[]>(this.equips);
			if (equips.Length > 0)
				this.equipList = new List<Equip>(equips);
			// Cleared first so that a repeated call does not append the same ranks twice.
			this.previousRankList.Clear();
			// Entries are read as plain objects and passed through Convert.ToInt32, so whatever
			// numeric type the JSON reader yields ends up as an int.
			object[] previousRanks = DataManager.ConvertJsonToData<object[]>(this.previousRanks);
			foreach (object previousRank in previousRanks)
				this.previousRankList.Add(System.Convert.ToInt32(previousRank));

			foreach (Equip equip in this.equipList)
			{
				equip.Init();
				equip.CalculateAbility();
			}
			foreach (Creature hero in this.heroList)
			{
				hero.Init();
				hero.ResetEquipsFromBag(this.equipList);
			}

			CalculatePoints();
		}

		/// <summary>
		/// Inverse of the unpacking in InitFromServer. Call it after any change to heroList,
		/// equipList or previousRankList, or the text fields keep the older data.
		/// </summary>
		public void PrepareToServer()
		{
			this.heroes = DataManager.ConvertDataToJson(this.heroList);
			this.equips = DataManager.ConvertDataToJson(this.equipList);
			this.previousRanks = DataManager.ConvertDataToJson(this.previousRankList);
		}

		/// <summary>
		/// Both totals are reset first, so calling this again does not accumulate. Each hero's
		/// fellowship mode is switched off before its points are read. An empty heroList gives 0
		/// for both.
		/// </summary>
		public void CalculatePoints()
		{
			this.offensivePoint = 0;
			this.defencePoint = 0;
			foreach (Creature hero in this.heroList)
			{
				hero.SetFellowshipMode(false);
				this.offensivePoint += hero.offensivePoint;
				this.defencePoint += hero.defencePoint;
			}
		}

		/// <summary>
		/// A heroMax of 0 means no limit; otherwise copying stops at heroMax, so heroMax 3 with
		/// five heroes keeps the first three. Deep copies keep the entry apart from the player's
		/// live heroes.
		/// </summary>
		public static Rank Create(RankInfo rankInfo)
		{
			Rank rank = new Rank();
			rank.isIgnore = Player.main.isIgnoreRank;
			rank.type = rankInfo.type;
			rank.num = rankInfo.num;
			rank.accountId = AccountManager.Instance.account.id;
			rank.playerId = AccountManager.Instance.account.playerId;
			rank.server = AccountManager.Instance.account.server;
			rank.userName = Player.main.userName;
			foreach (Creature hero in Player.main.heroes)
			{
				if (rankInfo.heroMax != 0 && rank.heroList.Count >= rankInfo.heroMax)
					break;
				rank.heroList.Add(hero.DeepCopy() as Creature);
			}

			// This can drop copied heroes that the mode bans, and it builds equipList, which is
			// empty until this runs.
			rank.VerifyAndRebuidPlayerRank();

			return rank;
		}

		/// <summary>
		/// Does nothing if no RankInfo is loaded for this type. Otherwise it rebuilds heroList in
		/// the player's hero order. A hero is kept only if the mode allows it and its id is already
		/// in the entry, so heroes the player no longer owns drop out and new heroes are never
		/// added. Kept heroes are replaced by fresh deep copies of the player's current heroes.
		/// </summary>
		public void VerifyAndRebuidPlayerRank()
		{
			if (DataManager.Instance.rankInfos.ContainsKey(this.type))
			{
				RankInfo rankInfo = DataManager.Instance.rankInfos[this.type];
				List<Creature> newHeroList = new List<Creature>();
				foreach (Creature creature in Player.main.heroes)
				{
					if (!rankInfo.CanHero(this, creature))
						continue;
					Creature oldHero = this.GetHeroById(creature.id);
					if (oldHero != null)
						newHeroList.Add(creature.DeepCopy() as Creature);
				}

				this.heroList.Clear();
				this.heroList.AddRange(newHeroList);
				this.RebuidEquips();

				CalculatePoints();
			}
		}

		/// <summary>
		/// Looks up the mode's equip-state map, keyed by equip id text and holding hero id text.
		/// Only equipment assigned to a hero in heroList is deep-copied, and each copy gets
		/// equipHeroId set. Each hero then takes its equipment from the new equipList.
		/// </summary>
		void RebuidEquips()
		{
			this.equipList.Clear();
			Dictionary<string, string> equipStates = Player.main.equipStates[Player.main.GetPvpEquipStateIndex(this.type.ToString())];
			foreach (Equip equip in Player.main.equips)
			{
				string key = equip.id.ToString();
				if (equipStates.ContainsKey(key))
				{
					long heroId = long.Parse(equipStates[key]);
					foreach (Creature hero in this.heroList)
					{
						if (heroId == hero.id)
						{
							Equip newEquip = equip.DeepCopy() as Equip;
							newEquip.equipHeroId = heroId;
							this.equipList.Add(newEquip);
						}
					}
				}
			}

			foreach (Creature hero in this.heroList)
				hero.ResetEquipsFromBag(this.equipList);
		}

		/// <summary>
		/// Linear search by id; returns null when no hero matches.
		/// </summary>
		public Creature GetHeroById(long id)
		{
			foreach (Creature hero in this.heroList)
				if (id == hero.id)
					return hero;
			return null;
		}

		/// <summary>
		/// Zero games returns 0 rather than dividing by zero. Otherwise the percentage is rounded
		/// to one decimal, e.g. 2 wins and 1 loss gives 66.666… and then 66.7.
		/// </summary>
		public float GetPvpWinPercent()
		{
			if (this.win + this.lose == 0)
				return 0f;
			return (float)System.Math.Round(((double)this.win / (this.win + this.lose)) * 100, 1);
		}
	}
}
