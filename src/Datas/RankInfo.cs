/*
 * Describes one ranking season for a mode: its number, hero limit and time window. It also decides
 * which heroes may enter. For Sky, GetSkyBannedHeroes derives each floor's bans from a
 * System.Random seeded with the season number and the floor, so a given season and floor always
 * draw the same numbers. The result is cached per floor. CanHero checks a hero's code against that
 * list and is called by Rank when it rebuilds an entry. IsEnd compares the window with
 * MFHttpManager.ServerNow.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using UnityEngine.UI;

namespace Datas
{
	[System.Serializable]
	public class RankInfo : MFData
	{
		public Type type;
		public ObscuredInt num;
		public ObscuredInt heroMax;
		public ObscuredInt limitStage;
		/// <summary>
		/// With these defaults an unset window reports as ended in IsEnd, since MaxValue is later
		/// than any server time.
		/// </summary>
		public System.DateTime startTime = System.DateTime.MaxValue;
		public System.DateTime endTime = System.DateTime.MinValue;

		[JsonFx.Json.JsonIgnore]
		private Dictionary<int, List<Creature.HeroCode>> _skyBannedHeroes = new Dictionary<int, List<Creature.HeroCode>>();

		public RankInfo()
		{
		}

		/// <summary>
		/// Converts both bounds with ToUniversalTime; call once after loading, because a second
		/// call converts again.
		/// </summary>
		public void InitFromServer()
		{
			this.startTime = this.startTime.ToUniversalTime();
			this.endTime = this.endTime.ToUniversalTime();
		}

		/// <summary>
		/// Types without a branch get an empty string.
		/// </summary>
		public static string GetName(RankInfo.Type type)
		{
			if (type == RankInfo.Type.Master)
				return Localization.Format("마스터대전");
			else if (type == RankInfo.Type.Infinity)
				return Localization.Format("무한대전");
			else if (type == RankInfo.Type.Beginner)
				return Localization.Format("루키대전");
			else if (type == RankInfo.Type.Sky)
				return Localization.Format("천공의탑");
			else if (type == RankInfo.Type.TwoTwo)
				return Localization.Format("2:2대전");
			return string.Empty;
		}

		/// <summary>
		/// Sky titles carry only the mode name; other titles add the month and week of month of the
		/// start time, taken in local time.
		/// </summary>
		public string GetTitle()
		{
			if (this.type == RankInfo.Type.Sky)
				return GetName(this.type);
			return GetName(this.type) + " " + Localization.Format("{0}월 {1}주차", this.startTime.ToLocalTime().Month, this.startTime.ToLocalTime().GetWeekOfMonth());
		}

		/// <summary>
		/// Returns true both before the start and from endTime on, so a season counts as open only
		/// while startTime &lt;= now &lt; endTime.
		/// </summary>
		public bool IsEnd()
		{
			if (this.startTime > MFHttpManager.ServerNow)
				return true;
			if (this.endTime <= MFHttpManager.ServerNow)
				return true;
			return false;
		}

		/// <summary>
		/// Only Sky restricts entry: the hero's creatureBase code is converted to a HeroCode and
		/// checked against the ban list for the entry's floor. Every other type accepts any hero.
		/// </summary>
		public bool CanHero(Rank rank, Creature creature)
		{
			if (this.type == RankInfo.Type.Sky)
			{
				List<Creature.HeroCode> bannedHeroes = this.GetSkyBannedHeroes(rank.floor);
				if (bannedHeroes.Contains(((string)creature.creatureBase.code).ToEnum<Creature.HeroCode>()))
					return false;
			}
			return true;
		}

		/// <summary>
		/// With N HeroCode values, floors up to N ban nobody. Floors above N and up to 3N ban one
		/// hero, and higher floors ban one pair from doubleBannedHeroesList. The seed is
		/// num*1000+floor, e.g. season 5, floor 20 gives 5020. Each floor's list is computed once
		/// per instance and then served from _skyBannedHeroes.
		/// </summary>
		public List<Creature.HeroCode> GetSkyBannedHeroes(int floor)
		{
			if (!this._skyBannedHeroes.ContainsKey(floor))
			{
				this._skyBannedHeroes[floor] = new List<Creature.HeroCode>();
				System.Array heroCodes = System.Enum.GetValues(typeof(Creature.HeroCode));
				if (floor > heroCodes.Length)
				{
					System.Random random = new System.Random(this.num * 1000 + floor);
					int pickedIndex = 0;
					if (floor <= heroCodes.Length * 3)
					{
						// The generator is drawn floor+1 times and only the last draw is kept.
						for (int i = 0; i <= floor; ++i)
							pickedIndex = random.Next(0, heroCodes.Length);
						this._skyBannedHeroes[floor].Add((Creature.HeroCode)heroCodes.GetValue(pickedIndex));
					}
					else
					{
						for (int i = 0; i <= floor; ++i)
							pickedIndex = random.Next(0, doubleBannedHeroesList.Count);
						// The index covers the 28 pairs below, which are every pair of the eight
						// listed hero codes.
						this._skyBannedHeroes[floor].AddRange(doubleBannedHeroesList[pickedIndex]);
					}
				}
			}
			return this._skyBannedHeroes[floor];
		}

		/// <summary>
		/// The numeric values are not in declaration order: Infinity is 1 and Beginner is 2.
		/// </summary>
		public enum Type { Master = 0, Beginner = 2, Infinity = 1, TwoTwo = 3, Sky = 4 }
		public static List<List<Creature.HeroCode>> doubleBannedHeroesList = new List<List<Creature.HeroCode>>() { 
			new List<Creature.HeroCode>(){Creature.HeroCode.Berserker, Creature.HeroCode.Knight},
			new List<Creature.HeroCode>(){Creature.HeroCode.Berserker, Creature.HeroCode.Crusader},
			new List<Creature.HeroCode>(){Creature.HeroCode.Berserker, Creature.HeroCode.Hunter},
			new List<Creature.HeroCode>(){Creature.HeroCode.Berserker, Creature.HeroCode.Thief},
			new List<Creature.HeroCode>(){Creature.HeroCode.Berserker, Creature.HeroCode.Healer},
			new List<Creature.HeroCode>(){Creature.HeroCode.Berserker, Creature.HeroCode.Wizard},
			new List<Creature.HeroCode>(){Creature.HeroCode.Berserker, Creature.HeroCode.Shaman},
			new List<Creature.HeroCode>(){Creature.HeroCode.Knight, Creature.HeroCode.Crusader},
			new List<Creature.HeroCode>(){Creature.HeroCode.Knight, Creature.HeroCode.Hunter},
			new List<Creature.HeroCode>(){Creature.HeroCode.Knight, Creature.HeroCode.Thief},
			new List<Creature.HeroCode>(){Creature.HeroCode.Knight, Creature.HeroCode.Healer},
			new List<Creature.HeroCode>(){Creature.HeroCode.Knight, Creature.HeroCode.Wizard},
			new List<Creature.HeroCode>(){Creature.HeroCode.Knight, Creature.HeroCode.Shaman},
			new List<Creature.HeroCode>(){Creature.HeroCode.Crusader, Creature.HeroCode.Hunter},
			new List<Creature.HeroCode>(){Creature.HeroCode.Crusader, Creature.HeroCode.Thief},
			new List<Creature.HeroCode>(){Creature.HeroCode.Crusader, Creature.HeroCode.Healer},
			new List<Creature.HeroCode>(){Creature.HeroCode.Crusader, Creature.HeroCode.Wizard},
			new List<Creature.HeroCode>(){Creature.HeroCode.Crusader, Creature.HeroCode.Shaman},
			new List<Creature.HeroCode>(){Creature.HeroCode.Hunter, Creature.HeroCode.Thief},
			new List<Creature.HeroCode>(){Creature.HeroCode.Hunter, Creature.HeroCode.Healer},
			new List<Creature.HeroCode>(){Creature.HeroCode.Hunter, Creature.HeroCode.Wizard},
			new List<Creature.HeroCode>(){Creature.HeroCode.Hunter, Creature.HeroCode.Shaman},
			new List<Creature.HeroCode>(){Creature.HeroCode.Thief, Creature.HeroCode.Healer},
			new List<Creature.HeroCode>(){Creature.HeroCode.Thief, Creature.HeroCode.Wizard},
			new List<Creature.HeroCode>(){Creature.HeroCode.Thief, Creature.HeroCode.Shaman},
			new List<Creature.HeroCode>(){Creature.HeroCode.Healer, Creature.HeroCode.Wizard},
			new List<Creature.HeroCode>(){Creature.HeroCode.Healer, Creature.HeroCode.Shaman},
			new List<Creature.HeroCode>(){Creature.HeroCode.Wizard, Creature.HeroCode.Shaman}
		};
	}
}
