/*
 * Holds name-table entries that are split by gender into the male and female dictionaries on
 * DataManager, keyed by code. SetBases fills those dictionaries, so it must run before either
 * GetBase overload can find anything. One overload finds a name by code. The other picks a random
 * name of one gender while skipping codes already in use.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    [Serializable]
    public class NameBase : MFData
    {
        public ObscuredInt code;
        public CreatureBase.Gender gen;
        public ObscuredString name;

        public static void SetBases(NameBase[] bases)
        {
            foreach (var unit in bases.Select((v, i) => new { v, i }))
            {
                // The stored name is replaced by its localized text in place, and the entry is
                // filed by gender. Any gender other than M goes to the female table, and a
                // repeated code overwrites the earlier entry.
                unit.v.name = Localization.Format(unit.v.name);
                if (unit.v.gen == CreatureBase.Gender.M)
                {
                    DataManager.Instance.maleNameBases[unit.v.code] = unit.v;
                }
                else
                {
                    DataManager.Instance.femaleNameBases[unit.v.code] = unit.v;
                }
            }
        }

        public static NameBase GetBase(int code)
        {
            // The male table is checked first, so a code present in both tables returns the male
            // entry.
            if (DataManager.Instance.maleNameBases.ContainsKey(code))
            {
                return DataManager.Instance.maleNameBases[code];
            }
            else if (DataManager.Instance.femaleNameBases.ContainsKey(code))
            {
                return DataManager.Instance.femaleNameBases[code];
            }
            else
            {
                // A missing code is logged and returns null, so callers must handle null.
                Debug.LogError("Not Found code(" + code + ")");
                return null;
            }
        }

        public static NameBase GetBase(CreatureBase.Gender gender, List<int> excludedCodes)
        {
            // Working on a copy lets the excluded codes be removed without changing the shared
            // tables. Any gender other than M uses the female names.
            Dictionary<int, NameBase> source = null;
            if (gender == CreatureBase.Gender.M)
                source = new Dictionary<int, NameBase>(DataManager.Instance.maleNameBases);
            else
                source = new Dictionary<int, NameBase>(DataManager.Instance.femaleNameBases);

            foreach (int code in excludedCodes)
            {
                source.Remove(code);
            }

            if (source.Count > 0)
            {
                List<NameBase> list = source.Values.ToList();
                // The upper bound of the integer Range is exclusive, so every remaining name can
                // be picked.
                return list[UnityEngine.Random.Range(0, list.Count)];
            }
            else
            {
                // When every name is excluded, or the table is empty, the error is logged and null
                // is returned.
                Debug.LogError("Not Found name");
                return null;
            }
        }

        public NameBase()
            : base()
        {
        }
    }
}
