namespace Datas {
    using CodeStage.AntiCheat.ObscuredTypes;
    using JsonFx.Json;
    using System;
    using System.Text;
    using UnityEngine;

    [Serializable]
    public class UpgradeBase : MFData {
        public enum Type {
            Default,
            Progress,
            ProgressPaid,
            ProgressFree,
            ProgressMax,
            PlusLine,
            ChangeLine
        }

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
        [JsonIgnore]
        public ObscuredDouble individualLevel = -1.0;

        public static void SetBases(UpgradeBase[] bases) {
            foreach (UpgradeBase upgradeBase in bases) {
                if (upgradeBase.code.StartsWith("Quest")) {
                    upgradeBase.name = Localization.Format((string) upgradeBase.name, new object[0]);
                }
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

        private void PerformLevelUp(double addValue, bool isTickValue = false) {
            double num = this.currentDoubleLevel;
            double num2 = num + addValue;
            if (this.type == Type.ProgressMax) {
                if (num2 > this.maxLevel) {
                    num2 = this.maxLevel;
                }
                if (num2 < 0.0) {
                    num2 = 0.0;
                }
            } else if ((this.type == Type.Progress) || (this.type == Type.ProgressPaid)) {
                if (isTickValue && (((int) num2) > ((int) num))) {
                    num2 = ((int) num) + 1;
                }
            } else {
                num2 = (int) num2;
            }
            if (this.individualLevel >= 0.0) {
                this.individualLevel = num2;
            } else {
                Player.main.SetUpgradeValue(this.code, num2);
            }
            if (((int) num2) != ((int) num)) {
                if ((this.jewelType != Jewel.Type.None) && (this.jewelType != Jewel.Type.HeroScroll)) {
                    Singleton<GameManager>.Instance.LogEvent("Buy", this.code, this.jewelType.ToString(), (long) GetLvUpPrice(-1, 1));
                }
                Player.UpdatedUpgardeLevelEvent(this.code, num2);
            }
        }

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
            return ((lvUpPrice == 0.0) || ((this.jewelType == Jewel.Type.Money) || (lvUpPrice <= (double) Player.main.GetJewel(this.jewelType, this.jewelCode.ToString()))));
        }

        public bool LevelUp(int addValue = 1, bool isFree = false) {
            if (!isFree) {
                if (!CanLevelUp(addValue)) {
                    return false;
                }
                Player.main.AddJewel(-GetLvUpPrice(this.currentLevel, addValue), this.jewelType, this.jewelCode.ToString(), this.code, true);
            }
            PerformLevelUp((double) addValue, false);
            return true;
        }

        public void StartLevelUpProgress(bool isFree = false) {
            if (!isFree) {
                Player.main.AddJewel(-GetLvUpPrice(-1, 1), this.jewelType, this.jewelCode.ToString(), this.code, true);
            }
            PerformLevelUp(0.001f, true);
        }

        public void AddProgress(double timeDelta) {
            if ((!this.isMaxLevel(-1) && ((this.type == Type.ProgressMax) || this.IsProgress()))) {
                PerformLevelUp(timeDelta / this.GetCustomValue(-1.0), true);
            }
        }

        public bool IsProgress() {
            double currentDoubleLevel = this.currentDoubleLevel;
            return (currentDoubleLevel != ((long) currentDoubleLevel));
        }

        public double GetCustomValue(double level = -1.0) {
            if (level == -1.0) {
                level = this.currentLevel;
            }
            if ((this.type == UpgradeBase.Type.PlusLine) || (this.type == UpgradeBase.Type.ChangeLine)) {
                level -= ((int) this.customLevel) - 1;
            }
            double num = 0.0;
            if (this.customType == ValueType.Pow) {
                num = this.customSeed * Math.Pow(this.customPow, level);
            }
            if (this.customType == ValueType.ReversePow) {
                num = this.customSeed * Math.Pow(level + 1.0, this.customPow);
            }
            return Math.Round(num, 5);
        }

        public string GetProgressTime() {
            float num = 0f;
            if (this.IsProgress()) {
                float currentDoubleLevel = (float) ((this.currentDoubleLevel - ((long) this.currentDoubleLevel)) / 1.0);
                num = Mathf.Ceil((float) (((float) this.GetCustomValue(-1.0)) * (1f - currentDoubleLevel)));
            }
            TimeSpan span = TimeSpan.FromSeconds((double) num);
            if (span.Hours > 0) {
                return $"{span.Hours:D2}:{span.Minutes:D2}:{span.Seconds:D2}";
            }
            return $"{span.Minutes:D2}:{span.Seconds:D2}";
        }

        public double GetValue(double level = -1.0) {
            if (level == -1.0) {
                level = this.currentLevel;
            }
            double num = 0.0;
            if (this.type == UpgradeBase.Type.ChangeLine) {
                if (level >= (int) this.customLevel) {
                    return this.GetCustomValue(level);
                }
            } else if ((this.type == UpgradeBase.Type.PlusLine) && (level >= (int) this.customLevel)) {
                num += this.GetCustomValue(level);
                level = ((int) this.customLevel) - 1;
            }
            if (this.valueType == ValueType.Pow) {
                num += this.valuePlus + (this.valueSeed * Math.Pow(this.valuePow, level));
            }
            if (this.valueType == ValueType.ReversePow) {
                num += this.valuePlus + (this.valueSeed * Math.Pow(level + 1.0, this.valuePow));
            }
            return Math.Round(num, 5);
        }

        public double GetLvUpPrice(int level = -1, int count = 1) {
            if (level == -1) {
                level = this.currentLevel;
            }
            if ((this.type == UpgradeBase.Type.ProgressPaid) && !this.IsProgress()) {
                return 0.0;
            }
            double num = 0.0;
            double num2 = 0.0;
            for (int i = 0; i < count; i++) {
                if (this.priceType == UpgradeBase.ValueType.Pow) {
                    num2 = this.priceSeed * Math.Pow(this.pricePow, level);
                } else if (this.priceType == UpgradeBase.ValueType.ReversePow) {
                    num2 = this.priceSeed * Math.Pow((level + 1), this.pricePow);
                }
                if (this.jewelType == Jewel.Type.None) {
                    num += CurrencyConverter.ToExtensionCurrency(num2, 4);
                } else {
                    num += Math.Floor(num2);
                }
                level++;
            }
            return num;
        }

        public double GetNextValueBonus(int levelCount) {
            return (this.GetValue((double) (this.currentLevel + levelCount)) - this.GetValue(this.currentLevel));
        }

        public float GetNextValueBonusPercent(int levelCount) {
            return (float) Math.Round((double) (this.GetNextValueBonus(levelCount) * 100.0));
        }

        public double GetNextCustomValueBonus(int levelCount) {
            return (this.GetCustomValue((double) (this.currentLevel + levelCount)) - this.GetCustomValue(this.currentLevel));
        }

        public float GetNextCustomValueBonusPercent(int levelCount) {
            return (float) Math.Round((double) (this.GetNextCustomValueBonus(levelCount) * 100.0));
        }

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

        public bool isMaxLevel(int level = -1) {
            if (level == -1) {
                level = this.currentLevel;
            }
            return ((this.maxLevel > 0.0) && (this.maxLevel <= level));
        }

        public override string GenerateKey() {
            return this.ComputeHash(Encoding.UTF8.GetBytes(new StringBuilder().Append(this.id).Append(this.type).Append(this.jewelType).Append((string) this.jewelCode).Append(this.code).Append(this.customType).Append(this.valueType).Append(this.priceType).Append((int) this.customLevel).Append((double) this.customSeed).Append((double) this.customPow).Append((double) this.valueSeed).Append((double) this.valuePow).Append((double) this.valuePlus).Append((double) this.priceSeed).Append((double) this.pricePow).Append((double) this.maxLevel).ToString()));
        }
    }
}
