// Stand-in for Unity's UnityEngine.JsonUtility (the engine can't be had here): Unity's serializer rules over
// System.Text.Json - public fields and [SerializeField] non-public fields (base classes' too), no properties, no
// [NonSerialized]; nested [Serializable] classes/structs, lists and arrays; enums as ints; engine objects skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            // This stub creates types that derive from UnityEngine.Object like any other class,
            // unlike Unity, which throws an ArgumentException when asked to deserialize into a new
            // instance of such a type.
            var obj = Create(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            try
            {
                using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                    Fill(objectToOverwrite, doc.RootElement);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(stream, options))
            {
                WriteObject(writer, obj);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && (t == type || t.Assembly != typeof(JsonUtility).Assembly); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (IsSerializableType(f.FieldType)) yield return f;
                }
            }
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            // Fields that hold engine objects are left out of both reading and writing in this
            // stub, unlike Unity, whose ToJson writes such a reference as an object with an
            // instanceID.
            if (IsEngineObject(t)) return false;
            var element = ElementType(t);
            if (element != null) return ElementType(element) == null && IsSerializableType(element);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static bool IsEngineObject(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.FullName == "UnityEngine.Object") return true;
            return false;
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        private static object Create(Type type)
        {
            if (type == typeof(string)) return "";
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static void Fill(object obj, JsonElement json)
        {
            foreach (var f in Fields(obj.GetType()))
            {
                if (!json.TryGetProperty(f.Name, out var value)) continue;
                var current = f.GetValue(obj);
                f.SetValue(obj, Read(value, f.FieldType, current));
            }
        }

        private static object Read(JsonElement json, Type type, object current)
        {
            switch (json.ValueKind)
            {
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    return current;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return type == typeof(bool) ? json.GetBoolean() : current;
                case JsonValueKind.Number:
                    if (type.IsEnum) return Enum.ToObject(type, json.TryGetInt64(out var l) ? l : (long)json.GetDouble());
                    if (type == typeof(bool)) return json.GetDouble() != 0;
                    if (type == typeof(string)) return json.GetRawText();
                    if (!type.IsPrimitive) return current;
                    if (type == typeof(float) || type == typeof(double)) return Convert.ChangeType(json.GetDouble(), type);
                    return json.TryGetInt64(out var n) ? Convert.ChangeType(n, type) : Convert.ChangeType(Math.Truncate(json.GetDouble()), type);
                case JsonValueKind.String:
                    if (type == typeof(string)) return json.GetString();
                    if (type.IsEnum) return Enum.TryParse(type, json.GetString(), out var e) ? e : current;
                    return current;
                case JsonValueKind.Array:
                    var element = ElementType(type);
                    if (element == null) return current;
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    foreach (var item in json.EnumerateArray()) list.Add(Read(item, element, Create(element)));
                    if (!type.IsArray) return list;
                    var array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                case JsonValueKind.Object:
                    if (type.IsPrimitive || type.IsEnum || type == typeof(string) || ElementType(type) != null) return current;
                    var target = current ?? Create(type);
                    Fill(target, json);
                    return target;
            }
            return current;
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj)
        {
            writer.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type)
        {
            if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type == typeof(float)) writer.WriteNumberValue((float)value);
            else if (type == typeof(double)) writer.WriteNumberValue((double)value);
            else if (type == typeof(char)) writer.WriteNumberValue((char)value);
            else if (type.IsEnum) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(ulong)) writer.WriteNumberValue((ulong)value);
            else if (type.IsPrimitive) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (ElementType(type) != null)
            {
                writer.WriteStartArray();
                if (value != null)
                    foreach (var item in (IEnumerable)value) WriteValue(writer, item, ElementType(type));
                writer.WriteEndArray();
            }
            else WriteObject(writer, value ?? Create(type));
        }
    }
}
