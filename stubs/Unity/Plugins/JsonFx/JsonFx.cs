// Stands in for the parts of the JsonFx.Json library that the game uses and does not carry in src/JsonFx:
// settings, JsonIgnore, the JsonConverter hooks (overridden by CustomConverter), the data-reader interfaces,
// and DataWriterProvider.ParseMediaType. JsonReader/JsonWriter are in the files beside this one.
using System;
using System.Collections.Generic;

namespace JsonFx.Json
{
    /// <summary>Members marked with it are neither written nor read.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }

    /// <summary>Changes how values of some types are written and read.
    /// "Simple" conversion writes a value as a plain JSON value of GetSimpleType; the other writes it as an object.</summary>
    public abstract class JsonConverter
    {
        public abstract bool CanConvert(Type type);
        public abstract Type GetSimpleType(Type t);
        public abstract bool CanSimpleConvert(Type t);
        public abstract object ReadSimpleJson(Type type, object value);
        public abstract object ReadJson(Type type, Dictionary<string, object> values);
        public abstract void WriteSimpleJson(JsonWriter writer, Type type, object value);
        public abstract Dictionary<string, object> WriteJson(Type type, object value);

        protected float CastFloat(object o)
        {
            return o == null ? 0f : Convert.ToSingle(o, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public abstract class JsonSettingsBase
    {
        internal readonly List<JsonConverter> converters = new List<JsonConverter>();

        /// <summary>Name of the member that holds an object's type (its FullName); null writes/reads no hints.</summary>
        public string TypeHintName { get; set; }

        public void AddTypeConverter(JsonConverter converter)
        {
            converters.Add(converter);
        }

        internal JsonConverter GetConverter(Type type, bool simple)
        {
            foreach (JsonConverter c in converters)
            {
                if (simple ? c.CanSimpleConvert(type) : c.CanConvert(type))
                    return c;
            }
            return null;
        }
    }

    public class JsonReaderSettings : JsonSettingsBase
    {
    }

    public class JsonWriterSettings : JsonSettingsBase
    {
        public bool PrettyPrint { get; set; }

        /// <summary>Kept for the callers; writing is the same either way.</summary>
        public bool DebugMode { get; set; }
    }

    public interface IDataReader
    {
        string ContentType { get; }
    }

    public interface IDataReaderProvider
    {
        IDataReader Find(string contentTypeHeader);
    }

    public static class DataWriterProvider
    {
        /// <summary>The media type of a Content-Type header, without its parameters ("application/json; charset=utf-8" → "application/json").</summary>
        public static string ParseMediaType(string type)
        {
            if (string.IsNullOrEmpty(type))
                return string.Empty;
            int semicolon = type.IndexOf(';');
            return (semicolon < 0 ? type : type.Substring(0, semicolon)).Trim();
        }
    }

    internal static class JsonMembers
    {
        /// <summary>Public instance fields and public get/set properties, without [JsonIgnore] and [NonSerialized].</summary>
        internal static IEnumerable<System.Reflection.MemberInfo> Of(Type type)
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
            foreach (var f in type.GetFields(flags))
            {
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsDefined(typeof(JsonIgnoreAttribute), true))
                    yield return f;
            }
            foreach (var p in type.GetProperties(flags))
            {
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null
                    && !p.IsDefined(typeof(JsonIgnoreAttribute), true))
                    yield return p;
            }
        }

        internal static Type TypeOf(System.Reflection.MemberInfo m)
        {
            return m is System.Reflection.FieldInfo f ? f.FieldType : ((System.Reflection.PropertyInfo)m).PropertyType;
        }
    }
}
