// Stands in for the Unity engine (UnityEngine.JSONSerializeModule): JsonUtility writes and reads the fields Unity
// serializes (public or [SerializeField], not static/readonly/[NonSerialized]) of plain classes and structs:
// numbers, bools, strings, enums (as numbers), arrays, List<T>, nested [Serializable] objects and Unity's structs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint }))
                    WriteObject(w, obj, 0);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = New(type);
            using (var doc = JsonDocument.Parse(json)) Fill(doc.RootElement, ref target);
            return target;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            using (var doc = JsonDocument.Parse(json)) Fill(doc.RootElement, ref objectToOverwrite);
        }

        static object New(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (EngineCloner.IsSerialized(f)) yield return f;
        }

        static bool IsList(Type t) { return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)); }
        static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                var v = f.GetValue(obj);
                if (v == null && !IsList(f.FieldType) && f.FieldType != typeof(string) && !(typeof(Object).IsAssignableFrom(f.FieldType))) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, v, f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type)) { w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0); w.WriteEndObject(); return; }
            if (type == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (type == typeof(float)) { w.WriteNumberValue((float)v); return; }
            if (type == typeof(double)) { w.WriteNumberValue((double)v); return; }
            if (type == typeof(decimal)) { w.WriteNumberValue((decimal)v); return; }
            if (type == typeof(char)) { w.WriteNumberValue((char)v); return; }
            if (type.IsPrimitive) { if (v is ulong ul) w.WriteNumberValue(ul); else w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (IsList(type))
            {
                w.WriteStartArray();
                if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, item, ElementType(type), depth + 1);
                w.WriteEndArray();
                return;
            }
            if (v == null || depth > 10) { w.WriteStartObject(); w.WriteEndObject(); return; }
            // Nested class values are written by their runtime type, whether or not that class is
            // [Serializable]. Unity's JsonUtility goes by the field's declared type and skips
            // fields whose class lacks [Serializable].
            WriteObject(w, v, depth);
        }

        static void Fill(JsonElement e, ref object target)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(target.GetType()))
            {
                if (!e.TryGetProperty(f.Name, out var p)) continue;
                if (TryRead(p, f.FieldType, f.GetValue(target), out var v)) f.SetValue(target, v);
            }
        }

        static bool TryRead(JsonElement e, Type type, object existing, out object value)
        {
            value = null;
            try
            {
                if (typeof(Object).IsAssignableFrom(type)) return false;
                if (type == typeof(string)) { value = e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText(); return true; }
                if (type == typeof(bool)) { value = e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0); return true; }
                if (type.IsEnum)
                {
                    value = e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString(), true) : Enum.ToObject(type, e.GetInt64());
                    return true;
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    if (e.ValueKind != JsonValueKind.Number) return false;
                    value = type == typeof(float) ? (object)(float)e.GetDouble() : type == typeof(double) ? e.GetDouble() : type == typeof(decimal) ? e.GetDecimal()
                        : type == typeof(ulong) ? e.GetUInt64() : Convert.ChangeType(e.GetInt64(), type, CultureInfo.InvariantCulture);
                    return true;
                }
                if (IsList(type))
                {
                    if (e.ValueKind != JsonValueKind.Array) return false;
                    var et = ElementType(type);
                    var items = new List<object>();
                    foreach (var item in e.EnumerateArray()) { TryRead(item, et, null, out var iv); items.Add(iv ?? (et.IsValueType ? Activator.CreateInstance(et) : null)); }
                    if (type.IsArray) { var arr = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i); value = arr; }
                    else { var list = (IList)Activator.CreateInstance(type); foreach (var i in items) list.Add(i); value = list; }
                    return true;
                }
                if (e.ValueKind != JsonValueKind.Object) return false;
                // The object is filled whatever its class, with no [Serializable] check. Unity
                // leaves fields of non-serializable classes untouched.
                var obj = existing ?? New(type);
                Fill(e, ref obj);
                value = obj;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}
