// Stand-in for FullSerializer's fsSerializer: reflection object graphs to fsData and back, in FullSerializer's rules and format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer
{
	/// <summary>
	/// Only reflection runs here, with no fsConverter or fsObjectProcessor looked up and no
	/// fsISerializationCallbacks methods called, while FullSerializer's fsSerializer does all of
	/// these.
	/// </summary>
	public class fsSerializer
	{
		/// <summary>
		/// A "$version" key is neither written nor acted on here and is ignored as an unknown
		/// member on reading, while FullSerializer writes and uses it for versioned types.
		/// </summary>
		private const string KeyRef = "$ref", KeyId = "$id", KeyType = "$type", KeyContent = "$content";
		private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// Unity types that FullSerializer writes through its own converters (or that have no public fields), by member names.
		private static readonly Dictionary<string, string[]> UnityMembers = new Dictionary<string, string[]>
		{
			["UnityEngine.Rect"] = new[] { "xMin", "yMin", "xMax", "yMax" },
			["UnityEngine.Bounds"] = new[] { "center", "size" },
			["UnityEngine.Keyframe"] = new[] { "time", "value", "tangentMode", "inTangent", "outTangent" },
			["UnityEngine.AnimationCurve"] = new[] { "keys", "preWrapMode", "postWrapMode" },
			["UnityEngine.LayerMask"] = new[] { "value" },
			["UnityEngine.RectOffset"] = new[] { "left", "right", "top", "bottom" },
			["UnityEngine.Gradient"] = new[] { "alphaKeys", "colorKeys" },
			["UnityEngine.Vector2Int"] = new[] { "x", "y" },
			["UnityEngine.Vector3Int"] = new[] { "x", "y", "z" },
		};

		private sealed class Member
		{
			public string Name;
			public Type Type;
			public MemberInfo Info;
			public bool CanRead, CanWrite;

			public object Get(object target)
			{
				// A property getter that throws gives null here, so the member is written as null,
				// while FullSerializer's fsMetaProperty.Read lets the exception through.
				try { return Info is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)Info).GetValue(target); }
				catch (TargetInvocationException) { return null; }
			}

			public void Set(object target, object value)
			{
				if (Info is FieldInfo f) f.SetValue(target, value);
				else ((PropertyInfo)Info).SetValue(target, value);
			}
		}

		private static readonly Dictionary<Type, Member[]> MetaCache = new Dictionary<Type, Member[]>();
		private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

		private int _depth;
		private int _nextId;
		private readonly Dictionary<object, int> _ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
		private readonly Dictionary<int, fsData> _definitions = new Dictionary<int, fsData>();
		private readonly HashSet<int> _referenced = new HashSet<int>();
		private readonly Dictionary<int, object> _objects = new Dictionary<int, object>();

		public fsResult TrySerialize<T>(T instance, out fsData data) => TrySerialize(typeof(T), instance, out data);

		public fsResult TrySerialize(Type storageType, object instance, out fsData data)
		{
			_depth++;
			try { return Serialize(storageType, instance, out data); }
			catch (Exception e) { data = new fsData(); return fsResult.Fail(e.ToString()); }
			finally
			{
				if (--_depth == 0)
				{
					// Like FullSerializer, an "$id" is written only on objects that are referenced somewhere.
					foreach (int id in _referenced) Prepend(_definitions[id], KeyId, new fsData(id.ToString(CultureInfo.InvariantCulture)));
					_ids.Clear(); _definitions.Clear(); _referenced.Clear(); _nextId = 0;
				}
			}
		}

		public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
		{
			_depth++;
			try { return Deserialize(data, storageType, ref result); }
			catch (Exception e) { return fsResult.Fail(e.ToString()); }
			finally { if (--_depth == 0) _objects.Clear(); }
		}

		private static void Prepend(fsData data, string key, fsData value)
		{
			data.BecomeWrapped();
			var dict = data.AsDictionary;
			var entries = dict.ToList();
			dict.Clear();
			dict[key] = value;
			foreach (var entry in entries) dict[entry.Key] = entry.Value;
		}

		private static bool IsUnityObject(Type type)
		{
			for (; type != null; type = type.BaseType) if (type.FullName == "UnityEngine.Object") return true;
			return false;
		}

		private static bool IsInteger(Type t) =>
			t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(sbyte) ||
			t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort);

		private static bool IsNumber(Type t) => IsInteger(t) || t == typeof(float) || t == typeof(double) || t == typeof(decimal);

		private static Type GetGenericArgs(Type type, Type openInterface, int index)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == openInterface) return type.GetGenericArguments()[index];
			var found = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == openInterface);
			return found?.GetGenericArguments()[index] ?? typeof(object);
		}

		private static readonly Dictionary<Type, MethodInfo> AddMethods = new Dictionary<Type, MethodInfo>();

		private static MethodInfo GetAddMethod(Type type)
		{
			lock (AddMethods)
			{
				if (!AddMethods.TryGetValue(type, out var add)) AddMethods[type] = add = FindAddMethod(type);
				return add;
			}
		}

		private static MethodInfo FindAddMethod(Type type)
		{
			if (!typeof(IEnumerable).IsAssignableFrom(type)) return null;
			var element = GetGenericArgs(type, typeof(IEnumerable<>), 0);
			var collection = typeof(ICollection<>).MakeGenericType(element);
			if (collection.IsAssignableFrom(type)) return collection.GetMethod("Add");
			foreach (var name in new[] { "Add", "Push", "Enqueue" })
			{
				var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1);
				if (method != null) return method;
			}
			return null;
		}

		private static bool IsList(Type type) => GetAddMethod(type) != null;

		private static bool HasAttribute(MemberInfo member, string name) =>
			member.GetCustomAttributes(true).Any(a => a.GetType().Name == name);

		private static bool IsSerializeOptIn(MemberInfo member) =>
			member.IsDefined(typeof(fsPropertyAttribute), true) || HasAttribute(member, "SerializeField");

		// FullSerializer's default rules: public fields, and auto-properties with a public getter (any setter);
		// anything else only with [fsProperty] or [SerializeField]; [fsIgnore] and [NonSerialized] skip.
		// Members of the type itself come first (properties, then fields), then those of its base types.
		private static Member[] GetMembers(Type type)
		{
			lock (MetaCache)
			{
				if (MetaCache.TryGetValue(type, out var cached)) return cached;
				if (type.FullName != null && UnityMembers.TryGetValue(type.FullName, out var names)) return MetaCache[type] = GetUnityMembers(type, names);
				var list = new List<Member>();
				for (var t = type; t != null; t = t.BaseType)
				{
					var declared = t.GetMembers(Declared);
					foreach (var member in declared.OfType<PropertyInfo>().Cast<MemberInfo>().Concat(declared.OfType<FieldInfo>()))
					{
						if (member.IsDefined(typeof(fsIgnoreAttribute), true) || member.IsDefined(typeof(NonSerializedAttribute), true)) continue;
						var property = member as PropertyInfo;
						var field = member as FieldInfo;
						var memberType = property != null ? property.PropertyType : field.FieldType;
						if (typeof(Delegate).IsAssignableFrom(memberType)) continue;
						if (property != null)
						{
							var getter = property.GetGetMethod(true);
							var setter = property.GetSetMethod(true);
							if ((getter ?? setter).IsStatic || property.GetIndexParameters().Length > 0) continue;
							if (!IsSerializeOptIn(property))
							{
								if (getter == null || setter == null || !getter.IsPublic) continue;
								if (t.GetField("<" + property.Name + ">k__BackingField", AnyInstance) == null) continue;
							}
						}
						else
						{
							if (field.IsStatic || field.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
							if (!field.IsPublic && !IsSerializeOptIn(field)) continue;
						}
						var attr = member.GetCustomAttribute<fsPropertyAttribute>(true);
						list.Add(new Member
						{
							Name = string.IsNullOrEmpty(attr?.Name) ? member.Name : attr.Name,
							Type = memberType,
							Info = member,
							CanRead = field != null || property.CanRead,
							CanWrite = field != null || property.CanWrite,
						});
					}
				}
				return MetaCache[type] = list.ToArray();
			}
		}

		private static Member[] GetUnityMembers(Type type, string[] names)
		{
			var list = new List<Member>();
			foreach (var name in names)
			{
				var field = type.GetField(name, AnyInstance);
				var property = field == null ? type.GetProperty(name, AnyInstance) : null;
				if (field == null && property == null) continue;
				list.Add(new Member
				{
					Name = name,
					Type = field?.FieldType ?? property.PropertyType,
					Info = (MemberInfo)field ?? property,
					CanRead = field != null || property.CanRead,
					CanWrite = field != null || property.CanWrite,
				});
			}
			return list.ToArray();
		}

		private static Type FindType(string name)
		{
			lock (TypeCache)
			{
				if (TypeCache.TryGetValue(name, out var found)) return found;
				found = Type.GetType(name, false);
				if (found == null)
					foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
						if ((found = assembly.GetType(name, false)) != null) break;
				return TypeCache[name] = found;
			}
		}

		private static object CreateInstance(Type type)
		{
			if (type.IsAbstract || type.IsInterface)
				throw new InvalidOperationException("Cannot create an instance of an interface or abstract type for " + type);
			if (type.IsValueType) return Activator.CreateInstance(type);
			var ctor = type.GetConstructor(AnyInstance, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		// ---------------------------------------------------------------- serialization

		private fsResult Serialize(Type storageType, object instance, out fsData data)
		{
			data = new fsData();
			if (instance == null) return fsResult.Success;
			var type = instance.GetType();
			if (IsUnityObject(type)) return fsResult.Success;

			bool cycles = !type.IsValueType && type != typeof(string) && !typeof(Type).IsAssignableFrom(type);
			int id = 0;
			if (cycles)
			{
				if (_ids.TryGetValue(instance, out id))
				{
					_referenced.Add(id);
					data = fsData.CreateDictionary();
					data.AsDictionary[KeyRef] = new fsData(id.ToString(CultureInfo.InvariantCulture));
					return fsResult.Success;
				}
				_ids[instance] = id = _nextId++;
			}

			var result = SerializeValue(type, instance, out data);
			if (result.Failed) return result;
			if (storageType != type && !storageType.IsSealed && storageType != typeof(Type))
				Prepend(data, KeyType, new fsData(type.FullName));
			if (cycles) _definitions[id] = data;
			return result;
		}

		private fsResult SerializeValue(Type type, object instance, out fsData data)
		{
			if (type == typeof(bool)) { data = new fsData((bool)instance); return fsResult.Success; }
			if (type == typeof(string) || type == typeof(char)) { data = new fsData(instance.ToString()); return fsResult.Success; }
			if (type == typeof(ulong)) { data = new fsData(unchecked((long)(ulong)instance)); return fsResult.Success; }
			if (IsInteger(type)) { data = new fsData(Convert.ToInt64(instance, CultureInfo.InvariantCulture)); return fsResult.Success; }
			if (type == typeof(float))
			{
				float f = (float)instance;
				// The shortest text of the float, so that 0.1f is written as 0.1 and reads back exactly.
				data = new fsData(float.IsFinite(f) ? double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) : f);
				return fsResult.Success;
			}
			if (type == typeof(double) || type == typeof(decimal)) { data = new fsData(Convert.ToDouble(instance, CultureInfo.InvariantCulture)); return fsResult.Success; }
			if (type.IsEnum) { data = SerializeEnum(type, instance); return fsResult.Success; }
			if (typeof(Type).IsAssignableFrom(type)) { data = new fsData(((Type)instance).FullName); return fsResult.Success; }
			if (type == typeof(DateTime)) { data = new fsData(((DateTime)instance).ToString("o", CultureInfo.InvariantCulture)); return fsResult.Success; }
			if (type == typeof(DateTimeOffset)) { data = new fsData(((DateTimeOffset)instance).ToString("o", CultureInfo.InvariantCulture)); return fsResult.Success; }
			if (type == typeof(TimeSpan) || type == typeof(Guid)) { data = new fsData(instance.ToString()); return fsResult.Success; }

			var result = fsResult.Success;
			fsData item;
			data = null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
			{
				var args = type.GetGenericArguments();
				data = fsData.CreateDictionary();
				if ((result += Serialize(args[0], type.GetProperty("Key").GetValue(instance), out item)).Failed) return result;
				data.AsDictionary["Key"] = item;
				if ((result += Serialize(args[1], type.GetProperty("Value").GetValue(instance), out item)).Failed) return result;
				data.AsDictionary["Value"] = item;
				return result;
			}
			if (type.IsArray && type.GetArrayRank() == 1 || !type.IsArray && !(instance is IDictionary) && IsList(type))
			{
				var elementType = type.IsArray ? type.GetElementType() : GetGenericArgs(type, typeof(IEnumerable<>), 0);
				data = fsData.CreateList();
				foreach (var element in (IEnumerable)instance)
				{
					var itemResult = Serialize(elementType, element, out item);
					result.AddMessages(itemResult);
					if (!itemResult.Failed) data.AsList.Add(item);
				}
				return result;
			}
			if (instance is IDictionary dictionary)
			{
				// Dictionaries whose keys all serialize to strings are JSON objects, others lists of {"Key","Value"}.
				var keyType = GetGenericArgs(type, typeof(IDictionary<,>), 0);
				var valueType = GetGenericArgs(type, typeof(IDictionary<,>), 1);
				var keys = new List<fsData>();
				var values = new List<fsData>();
				var enumerator = dictionary.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if ((result += Serialize(keyType, enumerator.Key, out item)).Failed) return result;
					keys.Add(item);
					if ((result += Serialize(valueType, enumerator.Value, out item)).Failed) return result;
					values.Add(item);
				}
				if (keys.All(k => k.IsString))
				{
					data = fsData.CreateDictionary();
					for (int i = 0; i < keys.Count; i++) data.AsDictionary[keys[i].AsString] = values[i];
				}
				else
				{
					data = fsData.CreateList();
					for (int i = 0; i < keys.Count; i++)
					{
						var pair = fsData.CreateDictionary();
						pair.AsDictionary["Key"] = keys[i];
						pair.AsDictionary["Value"] = values[i];
						data.AsList.Add(pair);
					}
				}
				return result;
			}

			data = fsData.CreateDictionary();
			foreach (var member in GetMembers(type))
			{
				if (!member.CanRead) continue;
				var itemResult = Serialize(member.Type, member.Get(instance), out item);
				result.AddMessages(itemResult);
				if (!itemResult.Failed) data.AsDictionary[member.Name] = item;
			}
			return result;
		}

		private static fsData SerializeEnum(Type type, object instance)
		{
			if (type.IsDefined(typeof(FlagsAttribute), false))
			{
				long value = Convert.ToInt64(instance, CultureInfo.InvariantCulture);
				var names = new List<string>();
				foreach (var flag in Enum.GetValues(type))
					if ((value & Convert.ToInt64(flag, CultureInfo.InvariantCulture)) != 0) names.Add(flag.ToString());
				return new fsData(string.Join(",", names));
			}
			string name = Enum.GetName(type, instance);
			return name != null ? new fsData(name) : new fsData(Convert.ToInt64(instance, CultureInfo.InvariantCulture));
		}

		// ---------------------------------------------------------------- deserialization

		private fsResult Deserialize(fsData data, Type storageType, ref object result)
		{
			if (data.IsNull) { result = null; return fsResult.Success; }
			var dict = data.IsDictionary ? data.AsDictionary : null;
			if (dict != null && dict.TryGetValue(KeyRef, out var refData))
			{
				if (_objects.TryGetValue(int.Parse(refData.AsString, CultureInfo.InvariantCulture), out result)) return fsResult.Success;
				return fsResult.Fail("Internal Deserialization Error - Object definition has not been encountered for object with id=" + refData.AsString);
			}

			var deserializeResult = fsResult.Success;
			var objectType = Nullable.GetUnderlyingType(storageType) ?? storageType;
			if (dict != null && dict.TryGetValue(KeyType, out var typeData))
			{
				var type = typeData.IsString ? FindType(typeData.AsString) : null;
				if (!typeData.IsString) deserializeResult.AddMessage(KeyType + " value must be a string (in " + data + ")");
				else if (type == null) return fsResult.Fail("Unable to locate specified type \"" + typeData.AsString + "\"");
				else if (!storageType.IsAssignableFrom(type)) deserializeResult.AddMessage("Ignoring type specifier; a field/property of type " + storageType + " cannot hold an instance of " + type);
				else objectType = type;
			}
			if (IsUnityObject(objectType)) return deserializeResult;

			int id = -1;
			if (dict != null && dict.TryGetValue(KeyId, out var idData))
			{
				// Registered before its members are read, so that references inside its own graph resolve.
				id = int.Parse(idData.AsString, CultureInfo.InvariantCulture);
				if (!objectType.IsArray && (result == null || result.GetType() != objectType)) result = CreateInstance(objectType);
				_objects[id] = result;
			}
			if (dict != null && dict.TryGetValue(KeyContent, out var content)) data = content;

			deserializeResult += DeserializeValue(data, objectType, ref result);
			if (id >= 0) _objects[id] = result;
			return deserializeResult;
		}

		private static fsResult Expected(fsData data, Type type) => fsResult.Fail("Cannot read " + data.Type + " as " + type + " (in " + data + ")");

		private fsResult DeserializeValue(fsData data, Type type, ref object result)
		{
			if (type == typeof(object) && !data.IsDictionary && !data.IsList)
			{
				result = data.IsBool ? data.AsBool : data.IsInt64 ? data.AsInt64 : data.IsDouble ? data.AsDouble : (object)data.AsString;
				return fsResult.Success;
			}
			if (type == typeof(bool))
			{
				if (!data.IsBool) return Expected(data, type);
				result = data.AsBool;
				return fsResult.Success;
			}
			if (IsNumber(type))
			{
				if (data.IsDouble) result = Convert.ChangeType(data.AsDouble, type, CultureInfo.InvariantCulture);
				else if (data.IsInt64) result = type == typeof(ulong) ? unchecked((ulong)data.AsInt64) : Convert.ChangeType(data.AsInt64, type, CultureInfo.InvariantCulture);
				else if (data.IsString) result = Convert.ChangeType(data.AsString, type, CultureInfo.InvariantCulture);
				else return Expected(data, type);
				return fsResult.Success;
			}
			if (type == typeof(string) || type == typeof(char))
			{
				if (!data.IsString) return Expected(data, type);
				result = type == typeof(string) ? data.AsString : (object)(data.AsString.Length > 0 ? data.AsString[0] : '\0');
				return fsResult.Success;
			}
			if (type.IsEnum) return DeserializeEnum(data, type, ref result);
			if (typeof(Type).IsAssignableFrom(type))
			{
				result = data.IsString ? FindType(data.AsString) : null;
				return result != null ? fsResult.Success : fsResult.Fail("Unable to find type " + data);
			}
			if (type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid))
			{
				if (data.IsInt64 && type == typeof(DateTime)) { result = new DateTime(data.AsInt64); return fsResult.Success; }
				if (!data.IsString) return Expected(data, type);
				string s = data.AsString;
				if (type == typeof(DateTime)) result = DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				else if (type == typeof(DateTimeOffset)) result = DateTimeOffset.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				else if (type == typeof(TimeSpan)) result = TimeSpan.Parse(s, CultureInfo.InvariantCulture);
				else result = new Guid(s);
				return fsResult.Success;
			}

			var outcome = fsResult.Success;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
			{
				if (!data.IsDictionary) return Expected(data, type);
				var args = type.GetGenericArguments();
				object key = null, value = null;
				if (data.AsDictionary.TryGetValue("Key", out var keyData) && (outcome += Deserialize(keyData, args[0], ref key)).Failed) return outcome;
				if (data.AsDictionary.TryGetValue("Value", out var valueData) && (outcome += Deserialize(valueData, args[1], ref value)).Failed) return outcome;
				result = Activator.CreateInstance(type, key, value);
				return outcome;
			}
			if (type.IsArray)
			{
				if (!data.IsList) return Expected(data, type);
				var elementType = type.GetElementType();
				var array = Array.CreateInstance(elementType, data.AsList.Count);
				int count = 0;
				foreach (var itemData in data.AsList)
				{
					object item = null;
					var itemResult = Deserialize(itemData, elementType, ref item);
					outcome.AddMessages(itemResult);
					if (!itemResult.Failed) array.SetValue(item, count++);
				}
				if (count < array.Length)
				{
					var shorter = Array.CreateInstance(elementType, count);
					Array.Copy(array, shorter, count);
					array = shorter;
				}
				result = array;
				return outcome;
			}

			if (result == null || result.GetType() != type) result = CreateInstance(type);
			if (result is IDictionary dictionary)
			{
				var keyType = GetGenericArgs(type, typeof(IDictionary<,>), 0);
				var valueType = GetGenericArgs(type, typeof(IDictionary<,>), 1);
				IEnumerable<KeyValuePair<fsData, fsData>> entries;
				if (data.IsDictionary)
					entries = data.AsDictionary.Where(e => !e.Key.StartsWith("$")).Select(e => new KeyValuePair<fsData, fsData>(new fsData(e.Key), e.Value));
				else if (data.IsList)
				{
					if (data.AsList.Any(e => !e.IsDictionary || !e.AsDictionary.ContainsKey("Key") || !e.AsDictionary.ContainsKey("Value")))
						return fsResult.Fail("Dictionary entries must be objects with \"Key\" and \"Value\" (in " + data + ")");
					entries = data.AsList.Select(e => new KeyValuePair<fsData, fsData>(e.AsDictionary["Key"], e.AsDictionary["Value"]));
				}
				else return Expected(data, type);
				foreach (var entry in entries)
				{
					object key = null, value = null;
					if ((outcome += Deserialize(entry.Key, keyType, ref key)).Failed) return outcome;
					if ((outcome += Deserialize(entry.Value, valueType, ref value)).Failed) return outcome;
					dictionary[key] = value;
				}
				return outcome;
			}
			if (IsList(type))
			{
				if (!data.IsList) return Expected(data, type);
				// As FullSerializer: items already in an indexable list are deserialized into and replaced; others are added.
				var elementType = GetGenericArgs(type, typeof(IEnumerable<>), 0);
				var add = GetAddMethod(type);
				var indexer = type.GetProperty("Item", BindingFlags.Instance | BindingFlags.Public, null, elementType, new[] { typeof(int) }, null);
				if (indexer == null || !indexer.CanWrite) { indexer = null; type.GetMethod("Clear", Type.EmptyTypes)?.Invoke(result, null); }
				int existing = indexer != null && result is ICollection collection ? collection.Count : 0;
				for (int i = 0; i < data.AsList.Count; i++)
				{
					object item = i < existing ? indexer.GetValue(result, new object[] { i }) : null;
					var itemResult = Deserialize(data.AsList[i], elementType, ref item);
					outcome.AddMessages(itemResult);
					if (itemResult.Failed) continue;
					if (i < existing) indexer.SetValue(result, item, new object[] { i });
					else add.Invoke(result, new[] { item });
				}
				return outcome;
			}

			if (!data.IsDictionary) return Expected(data, type);
			var members = GetMembers(type);
			foreach (var entry in data.AsDictionary)
			{
				foreach (var member in members)
				{
					if (member.Name != entry.Key || !member.CanWrite) continue;
					object value = member.CanRead ? member.Get(result) : null;
					var itemResult = Deserialize(entry.Value, member.Type, ref value);
					outcome.AddMessages(itemResult);
					if (!itemResult.Failed) member.Set(result, value);
				}
			}
			return outcome;
		}

		private static fsResult DeserializeEnum(fsData data, Type type, ref object result)
		{
			if (data.IsInt64) { result = Enum.ToObject(type, data.AsInt64); return fsResult.Success; }
			if (!data.IsString) return Expected(data, type);
			long value = 0;
			var names = Enum.GetNames(type);
			foreach (var part in data.AsString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string name = part.Trim();
				if (Array.IndexOf(names, name) < 0) return fsResult.Fail("Cannot find enum name " + name + " on type " + type);
				value |= Convert.ToInt64(Enum.Parse(type, name), CultureInfo.InvariantCulture);
			}
			result = Enum.ToObject(type, value);
			return fsResult.Success;
		}
	}
}
