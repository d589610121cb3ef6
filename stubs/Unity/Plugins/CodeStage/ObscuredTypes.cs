// Stands in for CodeStage Anti-Cheat Toolkit's obscured value types (CodeStage.AntiCheat.ObscuredTypes):
// plain value wrappers with the conversions and operators the game uses; the value is kept as is.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>, IComparable, IFormattable
    {
        private int value;

        private ObscuredInt(int value) { this.value = value; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.value; }
        public static ObscuredInt operator ++(ObscuredInt input) { return new ObscuredInt(input.value + 1); }
        public static ObscuredInt operator --(ObscuredInt input) { return new ObscuredInt(input.value - 1); }

        public bool Equals(ObscuredInt other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredInt o ? Equals(o) : obj is int t && value.Equals(t); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public int CompareTo(ObscuredInt other) { return value.CompareTo(other.value); }
        public int CompareTo(object obj) { return obj is ObscuredInt o ? CompareTo(o) : value.CompareTo(obj); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
        public string ToString(IFormatProvider provider) { return value.ToString(provider); }
        public string ToString(string format, IFormatProvider provider) { return value.ToString(format, provider); }
    }

    [Serializable]
    public struct ObscuredLong : IEquatable<ObscuredLong>, IComparable<ObscuredLong>, IComparable, IFormattable
    {
        private long value;

        private ObscuredLong(long value) { this.value = value; }

        public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
        public static implicit operator long(ObscuredLong value) { return value.value; }
        public static ObscuredLong operator ++(ObscuredLong input) { return new ObscuredLong(input.value + 1); }
        public static ObscuredLong operator --(ObscuredLong input) { return new ObscuredLong(input.value - 1); }

        public bool Equals(ObscuredLong other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredLong o ? Equals(o) : obj is long t && value.Equals(t); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public int CompareTo(ObscuredLong other) { return value.CompareTo(other.value); }
        public int CompareTo(object obj) { return obj is ObscuredLong o ? CompareTo(o) : value.CompareTo(obj); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
        public string ToString(IFormatProvider provider) { return value.ToString(provider); }
        public string ToString(string format, IFormatProvider provider) { return value.ToString(format, provider); }
    }

    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>, IComparable, IFormattable
    {
        private float value;

        private ObscuredFloat(float value) { this.value = value; }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.value; }
        public static ObscuredFloat operator ++(ObscuredFloat input) { return new ObscuredFloat(input.value + 1); }
        public static ObscuredFloat operator --(ObscuredFloat input) { return new ObscuredFloat(input.value - 1); }

        public bool Equals(ObscuredFloat other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredFloat o ? Equals(o) : obj is float t && value.Equals(t); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public int CompareTo(ObscuredFloat other) { return value.CompareTo(other.value); }
        public int CompareTo(object obj) { return obj is ObscuredFloat o ? CompareTo(o) : value.CompareTo(obj); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
        public string ToString(IFormatProvider provider) { return value.ToString(provider); }
        public string ToString(string format, IFormatProvider provider) { return value.ToString(format, provider); }
    }

    [Serializable]
    public struct ObscuredDouble : IEquatable<ObscuredDouble>, IComparable<ObscuredDouble>, IComparable, IFormattable
    {
        private double value;

        private ObscuredDouble(double value) { this.value = value; }

        public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
        public static implicit operator double(ObscuredDouble value) { return value.value; }
        public static implicit operator ObscuredDouble(ObscuredInt value) { return new ObscuredDouble((int)value); }
        public static ObscuredDouble operator ++(ObscuredDouble input) { return new ObscuredDouble(input.value + 1); }
        public static ObscuredDouble operator --(ObscuredDouble input) { return new ObscuredDouble(input.value - 1); }

        public bool Equals(ObscuredDouble other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredDouble o ? Equals(o) : obj is double t && value.Equals(t); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public int CompareTo(ObscuredDouble other) { return value.CompareTo(other.value); }
        public int CompareTo(object obj) { return obj is ObscuredDouble o ? CompareTo(o) : value.CompareTo(obj); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
        public string ToString(IFormatProvider provider) { return value.ToString(provider); }
        public string ToString(string format, IFormatProvider provider) { return value.ToString(format, provider); }
    }

    [Serializable]
    public struct ObscuredDecimal : IEquatable<ObscuredDecimal>, IComparable<ObscuredDecimal>, IComparable, IFormattable
    {
        private decimal value;

        private ObscuredDecimal(decimal value) { this.value = value; }

        public static implicit operator ObscuredDecimal(decimal value) { return new ObscuredDecimal(value); }
        public static implicit operator decimal(ObscuredDecimal value) { return value.value; }
        public static explicit operator float(ObscuredDecimal value) { return (float)value.value; }
        public static ObscuredDecimal operator ++(ObscuredDecimal input) { return new ObscuredDecimal(input.value + 1); }
        public static ObscuredDecimal operator --(ObscuredDecimal input) { return new ObscuredDecimal(input.value - 1); }

        public bool Equals(ObscuredDecimal other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredDecimal o ? Equals(o) : obj is decimal t && value.Equals(t); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public int CompareTo(ObscuredDecimal other) { return value.CompareTo(other.value); }
        public int CompareTo(object obj) { return obj is ObscuredDecimal o ? CompareTo(o) : value.CompareTo(obj); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
        public string ToString(IFormatProvider provider) { return value.ToString(provider); }
        public string ToString(string format, IFormatProvider provider) { return value.ToString(format, provider); }
    }

    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>, IComparable<ObscuredBool>, IComparable
    {
        private bool value;

        private ObscuredBool(bool value) { this.value = value; }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.value; }

        public bool Equals(ObscuredBool other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredBool o ? Equals(o) : obj is bool t && value.Equals(t); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public int CompareTo(ObscuredBool other) { return value.CompareTo(other.value); }
        public int CompareTo(object obj) { return obj is ObscuredBool o ? CompareTo(o) : value.CompareTo(obj); }
        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public sealed class ObscuredString : IEquatable<ObscuredString>, IComparable<ObscuredString>, IComparable
    {
        private readonly string value;

        private ObscuredString(string value) { this.value = value; }

        public static implicit operator ObscuredString(string value) { return value is null ? null : new ObscuredString(value); }
        public static implicit operator string(ObscuredString value) { return value is null ? null : value.value; }

        public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
        public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }

        public bool Equals(ObscuredString other) { return other is not null && value == other.value; }
        public override bool Equals(object obj) { return obj is ObscuredString o ? Equals(o) : obj is string s && value == s; }
        public override int GetHashCode() { return value.GetHashCode(); }
        public int Length { get { return value.Length; } }
        public bool StartsWith(string text) { return value.StartsWith(text); }
        public bool Contains(string text) { return value.Contains(text); }

        public int CompareTo(ObscuredString other) { return string.CompareOrdinal(value, other); }
        public int CompareTo(object obj) { return string.CompareOrdinal(value, obj is ObscuredString o ? o.value : (string)obj); }
        public override string ToString() { return value; }
    }
}
