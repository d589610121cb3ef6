/*
 * Provides loading-screen style tip texts. SetBases localizes each loaded tip into the data
 * manager's tip list. GetRandomTip draws from a private pool without repeats until the pool runs
 * out, then refills it from that list.
 */
namespace Datas {
    using CodeStage.AntiCheat.ObscuredTypes;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class TipBase : MFData {
        public enum Type {
            Hero,
            Equip,
            Stage,
            Dungeon,
            PvP,
            Tip,
            Etc
        }

        public ObscuredString tip;

        public TipBase.Type type;

        /// <summary>
        /// Draw pool for GetRandomTip. SetBases clears it so the next draw refills from the newly
        /// loaded tips.
        /// </summary>
        private static List<TipBase> tipBox = new List<TipBase>();

        public static void SetBases(TipBase[] bases) {
            TipBase.tipBox.Clear();
            foreach (TipBase tip in bases) {
                tip.tip = Localization.Format(tip.tip);
                Singleton<DataManager>.Instance.tipBases.Add(tip);
            }
        }

        public static string GetRandomTip() {
            // Refilling only when the pool is empty means each tip appears once per cycle. With no
            // tips loaded at all, the result is an empty string.
            if (TipBase.tipBox.Count == 0) {
                TipBase.tipBox = new List<TipBase>(Singleton<DataManager>.Instance.tipBases);
            }
            if (TipBase.tipBox.Count > 0) {
                TipBase instance = TipBase.tipBox[UnityEngine.Random.Range(0, TipBase.tipBox.Count)];
                TipBase.tipBox.Remove(instance);
                return instance.tip;
            }
            return string.Empty;
        }
    }
}
