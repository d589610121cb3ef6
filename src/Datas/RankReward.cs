/*
 * Holds one reward row for a ranking, with up to three reward type and value pairs, and turns a
 * single pair into a Treasure object.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using UnityEngine.UI;

namespace Datas
{
	[System.Serializable]
	public class RankReward : MFData
	{
		RankInfo.Type type;
		public ObscuredInt num;
		public ObscuredBool isRate;
		public ObscuredFloat rank;
		public ObscuredFloat rankTo;
		public ObscuredString rewardType1;
		public ObscuredDouble rewardValue1;
		public ObscuredString rewardType2;
		public ObscuredDouble rewardValue2;
		public ObscuredString rewardType3;
		public ObscuredDouble rewardValue3;

		public RankReward()
		{
		}

		/// <summary>
		/// Checks run in order: a Jewel type with value &gt;= 0, then an EquipDice type with value
		/// &gt;= 2, then "GradeBox". Anything else, including a value below those limits, returns a
		/// bare Treasure. Dice and box values are truncated to int, so 3.9 becomes 3.
		/// </summary>
		public static Treasure GetTreasure(string rewardType, double rewardValue)
		{
			Treasure treasure = new Treasure();
			if (System.Enum.IsDefined(typeof(Jewel.Type), rewardType) && rewardValue >= 0)
				treasure = new Jewel(rewardType.ToEnum<Jewel.Type>(), rewardValue, "Rank");
			else if (System.Enum.IsDefined(typeof(Datas.EquipDice.Type), rewardType) && rewardValue >= 2)
				treasure = new EquipDice(rewardType.ToEnum<Datas.EquipDice.Type>(), (int)rewardValue, 1f, 1, "Rank", false);
			else if (rewardType == "GradeBox")
				treasure = new GradeBox((int)rewardValue);
			return treasure;
		}
	}
}
