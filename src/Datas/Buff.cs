/*
 * Describes an active skill buff by its type, current and maximum value, and remaining time, all
 * stored in obscured types.
 */
#define USE_ANALYTICS
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Datas {
	[Serializable]
	public class Buff : MFData {
		public SkillBase.BuffType type;
		public ObscuredDouble value;
		public ObscuredDouble maxValue;
		public ObscuredFloat remainTime;

		public Buff() { }
		public Buff(SkillBase.BuffType _type, double _value, double _maxValue, float _remainTime) {
			type = _type;
			value = _value;
			maxValue = _maxValue;
			remainTime = _remainTime;
		}

		/// <summary>
		/// Returns the fill ratio: value 30 of max 120 gives 0.25, and a max of zero or less
		/// returns 0 rather than dividing.
		/// </summary>
		public double GetValueRate() {
			if (maxValue <= 0d) {
				return 0d;
			}
			return value / maxValue;
		}
	}
}
