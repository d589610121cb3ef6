/*
 * Defines upgrades that SetBases registers by code in the data manager. Each upgrade stores its
 * level either in its own individualLevel (when that is 0 or more) or in the player's shared
 * upgradeLevels table. Levels are doubles, and a fractional part marks a timed upgrade in
 * progress. LevelUp and StartLevelUpProgress charge the price through Player.main.AddJewel, then
 * call PerformLevelUp, which clamps or rounds by type, stores the level and raises the level event
 * when the whole level changes. Values and prices come from seed/pow formulas of the level.
 */
namespace Datas {
    using CodeStage.AntiCheat.ObscuredTypes;
    using JsonFx.Json;
    using System;
    using System.Text;
    using UnityEngine;

    [Serializable]
    public class UpgradeBase : MFData {
        /// <summary>
        /// Progress kinds advance through fractional levels over time. PlusLine and ChangeLine
        /// switch to the custom formula from customLevel onward.
        /// </summary>
        public enum Type {
            Default,
            Progress,
            ProgressPaid,
            ProgressFree,
            ProgressMax,
            PlusLine,
            ChangeLine
        }

        /// <summary>
        /// Pow computes seed × pow^level, and ReversePow computes seed × (level + 1)^pow. None
        /// leaves the value at 0.
        /// </summary>
        public enum ValueType {
            None,
            Pow,
            ReversePow
        }

        public int id;
        public UpgradeBase.Type type;
        public Jewel.Type jewelType;
        public ObscuredString jewelCode;
        public string code;
        public ObscuredString name;
        public ObscuredString description;
        public ObscuredString subDescription;
        public ValueType customType;
        public ValueType valueType;
        public ValueType priceType;
        public ObscuredInt customLevel;
        public ObscuredDouble customSeed;
        public ObscuredDouble customPow;
        public ObscuredDouble valueSeed;
        public ObscuredDouble valuePow;
        public ObscuredDouble valuePlus;
        public ObscuredDouble priceSeed;
        public ObscuredDouble pricePow;
        public ObscuredDouble maxLevel;
        /// <summary>
        /// At -1 the level is read from the player's shared table. Any value of 0 or more makes
        /// this instance keep its own level.
        /// </summary>
        [JsonIgnore]
        public ObscuredDouble individualLevel = -1.0;

        public static void SetBases(UpgradeBase[] bases) {
            foreach (UpgradeBase upgradeBase in bases) {
                // Only names of codes starting with "Quest" are localized here.
                if (upgradeBase.code.StartsWith("Quest")) {
                    upgradeBase.name = Localization.Format((string) upgradeBase.name);
                }
                // A later entry with the same code replaces the earlier one. Progress,
                // ProgressPaid and ProgressMax are also indexed in the progress map, but
                // ProgressFree is not.
                Singleton<DataManager>.Instance.upgradeBases[upgradeBase.code] = upgradeBase;
                if ((upgradeBase.type == UpgradeBase.Type.Progress) || ((upgradeBase.type == UpgradeBase.Type.ProgressPaid) || (upgradeBase.type == UpgradeBase.Type.ProgressMax))) {
                    Singleton<DataManager>.Instance.upgradeProgressBases[upgradeBase.code] = upgradeBase;
                }
            }
        }

        public static UpgradeBase GetBase(string code) {
            if (Singleton<DataManager>.Instance.upgradeBases.ContainsKey(code)) {
                return Singleton<DataManager>.Instance.upgradeBases[code];
            }
            Debug.LogError("Not Found Code(" + code + ")");
            return null;
        }

        /// <summary>
        /// Returns the first key ending with code in dictionary enumeration order. When several
        /// keys match, that order decides which one is returned.
        /// </summary>
        public static UpgradeBase GetBaseEndsWith(string code) {
            foreach (var pair in Singleton<DataManager>.Instance.upgradeBases) {
                if (pair.Key.EndsWith(code)) {
                    return pair.Value;
                }
            }
            Debug.LogError("Not Found Code(" + code + ")");
            return null;
        }

        ~UpgradeBase() {
        }

        /// <summary>
        /// Computes the new level by type. ProgressMax is clamped to the range 0 to maxLevel. For
        /// Progress and ProgressPaid, a tick that crosses a whole level stops at the next level:
        /// 3.95 + 0.2 gives 4.15, which becomes 4. Other types truncate, so 2 + 1.7 gives 3.
        /// </summary>
        private void PerformLevelUp(double addValue, bool isTickValue = false) {
            double before = this.currentDoubleLevel;
            double after = before + addValue;
            if (this.type == Type.ProgressMax) {
                if (after > this.maxLevel) {
                    after = this.maxLevel;
                }
                if (after < 0.0) {
                    after = 0.0;
                }
            } else if ((this.type == Type.Progress) || (this.type == Type.ProgressPaid)) {
                if (isTickValue && (((int) after) > ((int) before))) {
                    after = ((int) before) + 1;
                }
            } else {
                after = (int) after;
            }
            // The store target is the same one the level getters read, keeping them consistent.
            if (this.individualLevel >= 0.0) {
                this.individualLevel = after;
            } else {
                Player.main.SetUpgradeValue(this.code, after);
            }
            // Logging and the level event fire only when the whole-number part changes, so ticks
            // inside one level stay silent. The purchase log skips the None and HeroScroll jewel
            // types.
            if (((int) after) != ((int) before)) {
                if ((this.jewelType != Jewel.Type.None) && (this.jewelType != Jewel.Type.HeroScroll)) {
                    Singleton<GameManager>.Instance.LogEvent("Buy", this.code, this.jewelType.ToString(), (long) GetLvUpPrice(-1, 1));
                }
                Player.UpdatedUpgardeLevelEvent(this.code, after);
            }
        }

        /// <summary>
        /// A Progress upgrade already in progress cannot level. A ProgressPaid upgrade not in
        /// progress can always level, even at max. ProgressMax needs a whole level above 0, and
        /// other types fail at max. Finally, a price of 0 or a Money jewel type passes; otherwise
        /// the player must hold at least the price.
        /// </summary>
        public bool CanLevelUp(int addValue = 1) {
            if (this.type == Type.Progress) {
                if (this.IsProgress()) {
                    return false;
                }
            } else if ((this.type == Type.ProgressPaid) && !this.IsProgress()) {
                return true;
            }
            if (this.type == Type.ProgressMax) {
                if (this.currentLevel == 0) {
                    return false;
                }
            } else if (this.isMaxLevel(-1)) {
                return false;
            }
            double lvUpPrice = GetLvUpPrice(this.currentLevel, addValue);
            return ((lvUpPrice == 0.0) || ((this.jewelType == Jewel.Type.Money) || (lvUpPrice <= Player.main.GetJewel(this.jewelType, this.jewelCode.ToString()))));
        }

        public bool LevelUp(int addValue = 1, bool isFree = false) {
            if (!isFree) {
                if (!CanLevelUp(addValue)) {
                    return false;
                }
                // The price is charged first, passed as a negative amount, before the level
                // changes.
                Player.main.AddJewel(-GetLvUpPrice(this.currentLevel, addValue), this.jewelType, this.jewelCode.ToString(), this.code, true);
            }
            // With isTickValue false, Progress types keep their fraction: 3.4 + 1 gives 4.4.
            // Default-style types truncate instead.
            PerformLevelUp((double) addValue, false);
            return true;
        }

        /// <summary>
        /// Adds a tiny fraction so IsProgress turns true and AddProgress starts advancing the
        /// level. For ProgressPaid not yet in progress, GetLvUpPrice returns 0 at this point, so
        /// starting costs nothing.
        /// </summary>
        public void StartLevelUpProgress(bool isFree = false) {
            if (!isFree) {
                Player.main.AddJewel(-GetLvUpPrice(-1, 1), this.jewelType, this.jewelCode.ToString(), this.code, true);
            }
            PerformLevelUp(0.001f, true);
        }

        /// <summary>
        /// The custom value is the seconds needed per level. With a custom value of 60, a
        /// 1.5-second delta adds 0.025 levels. PerformLevelUp stops the advance at the next whole
        /// level.
        /// </summary>
        public void AddProgress(double timeDelta) {
            if ((!this.isMaxLevel(-1) && ((this.type == Type.ProgressMax) || this.IsProgress()))) {
                PerformLevelUp(timeDelta / this.GetCustomValue(-1.0), true);
            }
        }

        /// <summary>
        /// True only while the level has a fractional part: 4.0 gives false, 4.025 gives true.
        /// </summary>
        public bool IsProgress() {
            double currentDoubleLevel = this.currentDoubleLevel;
            return (currentDoubleLevel != ((long) currentDoubleLevel));
        }

        /// <summary>
        /// A level of -1 means the current level. PlusLine and ChangeLine rebase the level so
        /// customLevel maps to 1: with customLevel 10, level 12 becomes 3. The result is rounded to
        /// 5 decimals.
        /// </summary>
        public double GetCustomValue(double level = -1.0) {
            if (level == -1.0) {
                level = this.currentLevel;
            }
            if ((this.type == UpgradeBase.Type.PlusLine) || (this.type == UpgradeBase.Type.ChangeLine)) {
                level -= ((int) this.customLevel) - 1;
            }
            double value = 0.0;
            if (this.customType == ValueType.Pow) {
                value = this.customSeed * Math.Pow(this.customPow, level);
            }
            if (this.customType == ValueType.ReversePow) {
                value = this.customSeed * Math.Pow(level + 1.0, this.customPow);
            }
            return Math.Round(value, 5);
        }

        /// <summary>
        /// Remaining seconds are ceil(customValue × (1 − fraction)). A custom value of 60 at
        /// fraction 0.25 gives 45 and "00:45". When nothing is in progress the result is "00:00",
        /// and hours are shown only when above zero.
        /// </summary>
        public string GetProgressTime() {
            float seconds = 0f;
            if (this.IsProgress()) {
                float progressRate = (float) ((this.currentDoubleLevel - ((long) this.currentDoubleLevel)) / 1.0);
                seconds = Mathf.Ceil(((float) this.GetCustomValue(-1.0)) * (1f - progressRate));
            }
            TimeSpan span = TimeSpan.FromSeconds((double) seconds);
            if (span.Hours > 0) {
                return $"{span.Hours:D2}:{span.Minutes:D2}:{span.Seconds:D2}";
            }
            return $"{span.Minutes:D2}:{span.Seconds:D2}";
        }

        /// <summary>
        /// ChangeLine at or past customLevel returns the custom value alone. PlusLine adds the
        /// custom value and holds the base formula at customLevel − 1. With customLevel 10 and
        /// level 12, the result is custom(12) + base(9).
        /// </summary>
        public double GetValue(double level = -1.0) {
            if (level == -1.0) {
                level = this.currentLevel;
            }
            double value = 0.0;
            if (this.type == UpgradeBase.Type.ChangeLine) {
                if (level >= (int) this.customLevel) {
                    return this.GetCustomValue(level);
                }
            } else if ((this.type == UpgradeBase.Type.PlusLine) && (level >= (int) this.customLevel)) {
                value += this.GetCustomValue(level);
                level = ((int) this.customLevel) - 1;
            }
            if (this.valueType == ValueType.Pow) {
                value += this.valuePlus + (this.valueSeed * Math.Pow(this.valuePow, level));
            }
            if (this.valueType == ValueType.ReversePow) {
                value += this.valuePlus + (this.valueSeed * Math.Pow(level + 1.0, this.valuePow));
            }
            return Math.Round(value, 5);
        }

        /// <summary>
        /// Sums the prices of count consecutive levels starting at level. ProgressPaid is free
        /// while not in progress, judged by the current state even when level is given. Pow with
        /// seed 10, pow 2, level 3 and count 2 gives 80 + 160 = 240. The None jewel type goes
        /// through CurrencyConverter; other types are floored.
        /// </summary>
        public double GetLvUpPrice(int level = -1, int count = 1) {
            if (level == -1) {
                level = this.currentLevel;
            }
            if ((this.type == UpgradeBase.Type.ProgressPaid) && !this.IsProgress()) {
                return 0.0;
            }
            double price = 0.0;
            double levelPrice = 0.0;
            for (int i = 0; i < count; i++) {
                if (this.priceType == UpgradeBase.ValueType.Pow) {
                    levelPrice = this.priceSeed * Math.Pow(this.pricePow, level);
                } else if (this.priceType == UpgradeBase.ValueType.ReversePow) {
                    levelPrice = this.priceSeed * Math.Pow((level + 1), this.pricePow);
                }
                if (this.jewelType == Jewel.Type.None) {
                    price += CurrencyConverter.ToExtensionCurrency(levelPrice, 4);
                } else {
                    price += Math.Floor(levelPrice);
                }
                level++;
            }
            return price;
        }

        /// <summary>
        /// Gain in value from the current level to levelCount levels ahead.
        /// </summary>
        public double GetNextValueBonus(int levelCount) {
            return (this.GetValue((double) (this.currentLevel + levelCount)) - this.GetValue(this.currentLevel));
        }

        /// <summary>
        /// Scales the gain to percent and rounds to a whole number: 0.0345 gives 3.
        /// </summary>
        public float GetNextValueBonusPercent(int levelCount) {
            return (float) Math.Round(this.GetNextValueBonus(levelCount) * 100.0);
        }

        public double GetNextCustomValueBonus(int levelCount) {
            return (this.GetCustomValue((double) (this.currentLevel + levelCount)) - this.GetCustomValue(this.currentLevel));
        }

        public float GetNextCustomValueBonusPercent(int levelCount) {
            return (float) Math.Round(this.GetNextCustomValueBonus(levelCount) * 100.0);
        }

        /// <summary>
        /// Fills [v] and [c] with the raw values, then [v%] and [c%] with percents at one decimal.
        /// For example, 0.1234 becomes "12.3%".
        /// </summary>
        private string ReplaceValueText(string text, double value, double customValue) {
            string str = text.Replace("[v]", value.ToString()).Replace("[c]", customValue.ToString());
            value = Math.Round(value * 100.0, 1);
            customValue = Math.Round(customValue * 100.0, 1);
            return str.Replace("[v%]", value + "%").Replace("[c%]", customValue + "%");
        }

        public string GetSubDescription(double value, double customValue) {
            return this.ReplaceValueText(this.subDescription, value, customValue);
        }

        public string GetSubDescription(int level = -1) {
            if (level == -1) {
                level = this.currentLevel;
            }
            return this.ReplaceValueText(this.subDescription, this.GetValue((double) level), this.GetCustomValue((double) level));
        }

        public string GetDescription(double value, double customValue) {
            return this.ReplaceValueText(this.description, value, customValue);
        }

        public string GetDescription(int level = -1) {
            if (level == -1) {
                level = this.currentLevel;
            }
            return this.ReplaceValueText(this.description, this.GetValue((double) level), this.GetCustomValue((double) level));
        }

        /// <summary>
        /// Truncates the stored level. individualLevel wins when it is 0 or more, and a code
        /// missing from the player table counts as level 0.
        /// </summary>
        [JsonIgnore]
        public int currentLevel {
            get {
                if (this.individualLevel >= 0.0) {
                    return (int) this.individualLevel;
                }
                if (Player.main.upgradeLevels.ContainsKey(this.code)) {
                    return (int) Player.main.upgradeLevels[this.code];
                }
                return 0;
            }
        }

        [JsonIgnore]
        public double currentDoubleLevel {
            get {
                if (this.individualLevel >= 0.0) {
                    return (double) this.individualLevel;
                }
                if (Player.main.upgradeLevels.ContainsKey(this.code)) {
                    return (double) Player.main.upgradeLevels[this.code];
                }
                return 0;
            }
        }

        /// <summary>
        /// A maxLevel of 0 or below means no cap.
        /// </summary>
        public bool isMaxLevel(int level = -1) {
            if (level == -1) {
                level = this.currentLevel;
            }
            return ((this.maxLevel > 0.0) && (this.maxLevel <= level));
        }

        /// <summary>
        /// Concatenates the definition fields without separators into UTF-8 bytes for ComputeHash.
        /// Name, description, subDescription and individualLevel are left out, so they do not
        /// affect the key.
        /// </summary>
        public override string GenerateKey() {
            return this.ComputeHash(Encoding.UTF8.GetBytes(new StringBuilder().Append(this.id).Append(this.type).Append(this.jewelType).Append((string) this.jewelCode).Append(this.code).Append(this.customType).Append(this.valueType).Append(this.priceType).Append((int) this.customLevel).Append((double) this.customSeed).Append((double) this.customPow).Append((double) this.valueSeed).Append((double) this.valuePow).Append((double) this.valuePlus).Append((double) this.priceSeed).Append((double) this.pricePow).Append((double) this.maxLevel).ToString()));
        }
    }
}
