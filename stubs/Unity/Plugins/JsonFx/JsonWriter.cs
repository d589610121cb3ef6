// Stands in for JsonFx.Json.JsonWriter: writes objects as JSON text (the text itself through Newtonsoft.Json).
// Objects: a type hint first (TypeHintName: the type's FullName) when set, then the public fields and public get/set
// properties that are not [JsonIgnore]/[NonSerialized]. Enums as names, DateTime as round-trip ("o") text,
// dictionaries as objects keyed by the keys' text, other enumerables as arrays. Types a converter takes go through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonWriter
    {
        private readonly JsonWriterSettings settings;
        private readonly JsonTextWriter output;

        public JsonWriter(StringBuilder output, JsonWriterSettings settings)
        {
            this.settings = settings ?? new JsonWriterSettings();
            this.output = new JsonTextWriter(new StringWriter(output, CultureInfo.InvariantCulture));
            this.output.Formatting = this.settings.PrettyPrint ? Formatting.Indented : Formatting.None;
        }

        public void Write(int value) { output.WriteValue(value); output.Flush(); }
        public void Write(long value) { output.WriteValue(value); output.Flush(); }
        public void Write(float value) { output.WriteValue(value); output.Flush(); }
        public void Write(double value) { output.WriteValue(value); output.Flush(); }
        public void Write(decimal value) { output.WriteValue(value); output.Flush(); }
        public void Write(bool value) { output.WriteValue(value); output.Flush(); }
        public void Write(string value) { output.WriteValue(value); output.Flush(); }

        public void Write(object value)
        {
            WriteValue(value);
            output.Flush();
        }

        private void WriteValue(object value)
        {
            if (value == null)
            {
                output.WriteNull();
                return;
            }
            Type type = value.GetType();
            JsonConverter converter = settings.GetConverter(type, true);
            if (converter != null)
            {
                converter.WriteSimpleJson(this, type, value);
                return;
            }
            converter = settings.GetConverter(type, false);
            if (converter != null)
            {
                WriteValue(converter.WriteJson(type, value));
                return;
            }
            switch (value)
            {
                case string s: output.WriteValue(s); return;
                case Enum e: output.WriteValue(e.ToString()); return;
                case DateTime d: output.WriteValue(d.ToString("o", CultureInfo.InvariantCulture)); return;
                case IDictionary dictionary:
                    output.WriteStartObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        output.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        WriteValue(entry.Value);
                    }
                    output.WriteEndObject();
                    return;
                case IEnumerable list:
                    output.WriteStartArray();
                    foreach (object item in list)
                        WriteValue(item);
                    output.WriteEndArray();
                    return;
            }
            if (type.IsPrimitive || value is decimal)
            {
                output.WriteValue(value);
                return;
            }
            output.WriteStartObject();
            if (!string.IsNullOrEmpty(settings.TypeHintName))
            {
                output.WritePropertyName(settings.TypeHintName);
                output.WriteValue(type.FullName);
            }
            foreach (var member in JsonMembers.Of(type))
            {
                output.WritePropertyName(member.Name);
                WriteValue(member is System.Reflection.FieldInfo f ? f.GetValue(value) : ((System.Reflection.PropertyInfo)member).GetValue(value));
            }
            output.WriteEndObject();
        }
    }
}
