/*
 * Serializable log entry made of a title, a long value and a description, kept in anti-cheat
 * obscured fields.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using System;

    [Serializable]
    public class MFLog : Unit
    {
        public ObscuredString title;
        public ObscuredLong value;
        public ObscuredString desc;

        public MFLog()
            : base()
        {
        }

        /// <summary>
        /// Plain strings and longs are assigned into the obscured fields through those types'
        /// implicit conversions.
        /// </summary>
        public MFLog(string title, long value, string desc)
            : base()
        {
            this.title = title;
            this.value = value;
            this.desc = desc;
        }
    }
}
