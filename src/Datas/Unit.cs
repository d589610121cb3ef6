/*
 * Base for objects told apart by a numeric id. Each construction takes the next value of a static
 * counter, and Equals compares ids only.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using JsonFx.Json;
    using System;

    [Serializable]
    public class Unit : MFData, IEquatable<Unit>
    {
        [JsonIgnore]
        public static long lastCreatedId = 0L;
        public ObscuredLong id;

        public Unit()
        {
            this.CreateId();
        }

        ~Unit()
        {
        }

        public void CreateId()
        {
            // The counter is static and shared by every Unit. Pre-incrementing makes the first id
            // 1 when the counter starts at 0.
            lastCreatedId++;
            this.id = lastCreatedId;
        }

        protected virtual void PerformLoadEvent(Player player)
        {
        }

        public bool Equals(Unit other)
        {
            return (((long) this.id) == ((long) other.id));
        }
    }
}
