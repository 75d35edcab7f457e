// Stand-in for UnityEngine's JsonUtility: JSON by Unity's serializer rules (public and [SerializeField] fields, no properties or dictionaries, enums as numbers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Unity stops nesting serializable classes at this depth.
        const int MaxDepth = 10;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(stream, options))
            {
                if (IsValue(obj.GetType()) || IsList(obj.GetType()))
                {
                    writer.WriteStartObject();
                    writer.WriteEndObject();
                }
                else
                    WriteObject(writer, obj, 0);
            }
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            // This stub builds an instance of any type, while Unity's FromJson refuses to create
            // new MonoBehaviour or ScriptableObject instances and throws an ArgumentException.
            object obj = New(type);
            Overwrite(json, ref obj);
            return obj;
        }

        static void Overwrite(string json, ref object obj)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                ReadObject(doc.RootElement, obj, 0);
            }
        }

        // Base class fields first, as Unity writes them.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)))
                        continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)))
                        continue;
                    if (IsValue(f.FieldType) || IsList(f.FieldType) && IsSerializable(ElementType(f.FieldType)) || IsSerializable(f.FieldType))
                        yield return f;
                }
        }

        static bool IsValue(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
        }

        static bool IsList(Type t)
        {
            return t.IsArray && t.GetArrayRank() == 1 || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static Type ElementType(Type t)
        {
            return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        }

        // Nested classes and structs need [Serializable]; the engine's own structs (Vector3, Color, ...) are serializable too.
        static bool IsSerializable(Type t)
        {
            if (IsValue(t))
                return true;
            // Fields that hold a UnityEngine.Object are left out of the JSON entirely here,
            // whereas Unity writes such a reference as an object carrying the instance's id.
            if (IsList(t) || typeof(Object).IsAssignableFrom(t) || typeof(IEnumerable).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface
                || t.IsGenericTypeDefinition || t.Assembly == typeof(object).Assembly)
                return false;
            if (t.IsValueType && t.Namespace == "UnityEngine")
                return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        // Unity builds a class without calling a constructor when it has no parameterless one.
        static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (!IsValue(f.FieldType) && depth >= MaxDepth)
                    continue;
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.FieldType, f.GetValue(obj), depth + 1);
            }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, Type type, object value, int depth)
        {
            if (type == typeof(string))
                writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool))
                writer.WriteBooleanValue((bool)value);
            else if (type.IsEnum)
                writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                double d = Convert.ToDouble(value);
                if (double.IsNaN(d) || double.IsInfinity(d))
                    writer.WriteRawValue(double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity", true);
                else if (type == typeof(float))
                    writer.WriteRawValue(((float)value).ToString("R", System.Globalization.CultureInfo.InvariantCulture), true);
                else
                    writer.WriteNumberValue(d);
            }
            else if (type == typeof(char))
                writer.WriteNumberValue((char)value);
            else if (type == typeof(ulong))
                writer.WriteNumberValue((ulong)value);
            else if (type.IsPrimitive)
                writer.WriteNumberValue(Convert.ToInt64(value));
            else if (IsList(type))
            {
                writer.WriteStartArray();
                if (value != null)
                    foreach (object item in (IList)value)
                        WriteValue(writer, ElementType(type), item, depth);
                writer.WriteEndArray();
            }
            else
                WriteObject(writer, value ?? New(type), depth);
        }

        static void ReadObject(JsonElement element, object obj, int depth)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                JsonElement value;
                if (!element.TryGetProperty(f.Name, out value) || !IsValue(f.FieldType) && depth >= MaxDepth)
                    continue;
                f.SetValue(obj, ReadValue(value, f.FieldType, f.GetValue(obj), depth + 1));
            }
        }

        static object ReadValue(JsonElement element, Type type, object current, int depth)
        {
            if (type == typeof(string))
                return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ValueKind == JsonValueKind.Null ? current : element.GetRawText();
            if (type == typeof(bool))
                return element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.Number && element.GetDouble() != 0;
            if (type.IsEnum || type.IsPrimitive || type == typeof(decimal))
            {
                double number;
                if (element.ValueKind == JsonValueKind.Number)
                    number = element.GetDouble();
                else if (element.ValueKind != JsonValueKind.String || !double.TryParse(element.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                    return current;
                if (type.IsEnum)
                    return Enum.ToObject(type, (long)number);
                if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                    return Convert.ChangeType(number, type);
                return element.ValueKind == JsonValueKind.Number && element.TryGetInt64(out long whole) ? Convert.ChangeType(whole, type) : Convert.ChangeType(Math.Truncate(number), type);
            }
            if (IsList(type))
            {
                if (element.ValueKind != JsonValueKind.Array)
                    return current;
                Type itemType = ElementType(type);
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (JsonElement item in element.EnumerateArray())
                    list.Add(ReadValue(item, itemType, itemType.IsValueType ? Activator.CreateInstance(itemType) : null, depth));
                if (!type.IsArray)
                    return list;
                Array array = Array.CreateInstance(itemType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (element.ValueKind != JsonValueKind.Object)
                return current;
            object obj = current ?? New(type);
            ReadObject(element, obj, depth);
            return obj;
        }
    }
}
