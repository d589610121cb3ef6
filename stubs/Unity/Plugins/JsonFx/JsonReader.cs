// Stands in for JsonFx.Json.JsonReader: reads JSON text (parsed by Newtonsoft.Json) back into objects.
// An object with a type hint becomes that class (FullName searched in the loaded assemblies, or an assembly-qualified
// name); without one it becomes the expected member type, or Dictionary<string,object> when nothing is expected.
// Members are set by name and converted to their type (numbers, strings, enums by name or number, DateTime, nested
// objects, arrays, lists, dictionaries; types a converter takes through it). Untyped numbers are int when they fit,
// else long, else double. An untyped array of objects of one hinted class becomes an array of that class, an array
// of plain objects a Dictionary<string,object>[], any other array an object[].
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public class JsonReader
    {
        private static readonly ConcurrentDictionary<string, Type> hintedTypes = new ConcurrentDictionary<string, Type>();

        private readonly JsonReaderSettings settings;
        private readonly string input;

        public JsonReader(string input, JsonReaderSettings settings)
        {
            this.input = input;
            this.settings = settings ?? new JsonReaderSettings();
        }

        public object Deserialize()
        {
            return Deserialize(null);
        }

        /// <summary>Reads the input as the given type (an empty array as an empty array of its element type).</summary>
        public T Deserialize<T>()
        {
            return (T)Deserialize(typeof(T));
        }

        private object Deserialize(Type type)
        {
            var reader = new JsonTextReader(new StringReader(input))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
            };
            return Read(JToken.ReadFrom(reader), type);
        }

        private object Read(JToken token, Type type)
        {
            if (type == typeof(object))
                type = null;
            if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return type != null && type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type != null && Nullable.GetUnderlyingType(type) != null)
                type = Nullable.GetUnderlyingType(type);
            if (type != null)
            {
                JsonConverter converter = settings.GetConverter(type, true);
                if (converter != null)
                    return converter.ReadSimpleJson(type, Read(token, converter.GetSimpleType(type)));
                converter = settings.GetConverter(type, false);
                if (converter != null && token is JObject)
                    return converter.ReadJson(type, (Dictionary<string, object>)Read(token, typeof(Dictionary<string, object>)));
            }
            switch (token)
            {
                case JObject obj: return ReadObject(obj, type);
                case JArray array: return ReadArray(array, type);
                default: return ReadValue(((JValue)token).Value, type);
            }
        }

        private object ReadObject(JObject obj, Type type)
        {
            string hintName = settings.TypeHintName;
            JToken hint = string.IsNullOrEmpty(hintName) ? null : obj[hintName];
            if (hint != null && hint.Type == JTokenType.String)
            {
                Type hinted = FindType((string)hint);
                if (type == null || type.IsAssignableFrom(hinted))
                    type = hinted;
            }
            if (type == null || type.IsInterface || typeof(IDictionary).IsAssignableFrom(type))
            {
                Type[] kv = type != null && type.IsGenericType && type.GetGenericArguments().Length == 2
                    ? type.GetGenericArguments() : new[] { typeof(string), typeof(object) };
                var dictionary = (IDictionary)Activator.CreateInstance(type == null || type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(kv) : type);
                foreach (var property in obj.Properties())
                {
                    if (property.Name != hintName)
                        dictionary[Read(new JValue(property.Name), kv[0])] = Read(property.Value, kv[1]);
                }
                return dictionary;
            }
            object result = Activator.CreateInstance(type, true);
            foreach (var member in JsonMembers.Of(type))
            {
                JToken value = obj[member.Name];
                if (value == null)
                    continue;
                object read = Read(value, JsonMembers.TypeOf(member));
                if (member is FieldInfo field)
                    field.SetValue(result, read);
                else
                    ((PropertyInfo)member).SetValue(result, read);
            }
            return result;
        }

        private object ReadArray(JArray array, Type type)
        {
            Type itemType = type == null ? null
                : type.IsArray ? type.GetElementType()
                : type.IsGenericType ? type.GetGenericArguments()[0]
                : typeof(object);
            var items = new List<object>(array.Count);
            foreach (JToken item in array)
                items.Add(Read(item, itemType));
            if (itemType == null)
            {
                Type common = items.Count > 0 && items.All(o => o != null && o.GetType() == items[0].GetType()) ? items[0].GetType() : null;
                if (common == typeof(Dictionary<string, object>) || common != null && array.All(o => o is JObject j && j[settings.TypeHintName ?? ""] != null))
                    itemType = common;
                else
                    itemType = typeof(object);
                type = itemType.MakeArrayType();
            }
            if (type.IsArray)
            {
                Array result = Array.CreateInstance(itemType, items.Count);
                for (int i = 0; i < items.Count; i++)
                    result.SetValue(items[i], i);
                return result;
            }
            object collection = Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type);
            MethodInfo add = collection.GetType().GetMethod("Add", new[] { itemType });
            foreach (object item in items)
                add.Invoke(collection, new[] { item });
            return collection;
        }

        private static object ReadValue(object value, Type type)
        {
            if (value is System.Numerics.BigInteger big)
                value = (double)big;
            if (type == null)
            {
                if (value is long l && l >= int.MinValue && l <= int.MaxValue)
                    return (int)l;
                return value;
            }
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, value);
            if (type == typeof(DateTime))
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static Type FindType(string name)
        {
            return hintedTypes.GetOrAdd(name, n =>
                Type.GetType(n)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(t => t != null)
                ?? throw new InvalidCastException("JsonReader: unknown type hint " + n));
        }
    }
}
