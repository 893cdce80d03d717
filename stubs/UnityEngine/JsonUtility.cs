// Stand-in for the engine's JsonUtility, handing on to Newtonsoft.Json with Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityContractResolver(),
			DateParseHandling = DateParseHandling.None,
		};

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
			return JsonConvert.DeserializeObject(json, type, settings);
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			JsonConvert.PopulateObject(json, objectToOverwrite, settings);
		}

		// Unity's rules: fields only, public or [SerializeField], not static, const, readonly or
		// [NonSerialized], and only of types Unity serializes.
		class UnityContractResolver : DefaultContractResolver
		{
			static bool Serializable(Type type)
			{
				if (type.IsArray) type = type.GetElementType();
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) type = type.GetGenericArguments()[0];
				return !(type.IsInterface || type == typeof(DateTime) || typeof(Delegate).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type)
					|| type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>));
			}

			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				// Private fields of base classes are found on each class of the chain, base class first; the
				// engine's own object classes hold none that are serialized.
				for (Type type = objectType; type != null && !(typeof(Object).IsAssignableFrom(type) && (type.Namespace ?? "").StartsWith("UnityEngine")); type = type.BaseType)
				{
					members.InsertRange(0, type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType)));
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = property.Writable = true;
				property.ValueProvider = new NeverNull(property.ValueProvider, property.PropertyType);
				// Lists and arrays are read anew; a nested object already there is overwritten in place.
				if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string))
					property.ObjectCreationHandling = ObjectCreationHandling.Replace;
				return property;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract contract = base.CreateObjectContract(objectType);
				// Created as Unity does: the parameterless constructor when there is one, else uninitialised.
				ConstructorInfo constructor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				contract.CreatorParameters.Clear();
				contract.OverrideCreator = args => constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(objectType);
				if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
				{
					contract.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
					contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
				}
				return contract;
			}
		}

		// Unity writes no nulls: a null string is written as "", a null list or array as [].
		class NeverNull : IValueProvider
		{
			readonly IValueProvider inner;
			readonly Type type;

			public NeverNull(IValueProvider inner, Type type)
			{
				this.inner = inner;
				this.type = type;
			}

			public void SetValue(object target, object value) { inner.SetValue(target, value); }

			public object GetValue(object target)
			{
				object value = inner.GetValue(target);
				if (value != null) return value;
				if (type == typeof(string)) return "";
				if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
				return typeof(IList).IsAssignableFrom(type) ? Activator.CreateInstance(type) : null;
			}
		}
	}
}
