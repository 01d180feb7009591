// Stand-in for JsonFx's JsonReader: Deserialize<T> reads JSON through Newtonsoft.Json into the shapes JsonFx gave the code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
	/// <summary>
	/// Typed members (public fields and settable properties) are filled by name; unknown keys are
	/// ignored and missing ones keep their defaults. Dictionaries (and classes derived from them)
	/// take every key. An untyped value (object) becomes Dictionary&lt;string, object&gt; for an object,
	/// object[] for an array, int for an integral number (long when it does not fit), double for
	/// other numbers, bool or string. Scalars convert leniently: "12" fills a number, 12 fills a
	/// string as "12". Empty text gives default(T); text that is not JSON throws.
	/// </summary>
	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return default(T);
			var token = Parse(value);
			var result = Convert(token, typeof(T));
			return result == null ? default(T) : (T)result;
		}

		static JToken Parse(string text)
		{
			using (var reader = new JsonTextReader(new System.IO.StringReader(text)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				var token = JToken.ReadFrom(reader);
				while (reader.Read())
				{
					if (reader.TokenType != JsonToken.Comment)
						throw new JsonReaderException("Unexpected text after the JSON value.");
				}
				return token;
			}
		}

		static object Convert(JToken token, Type type)
		{
			if (type == typeof(object))
				return Untyped(token);
			if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			var nullable = Nullable.GetUnderlyingType(type);
			if (nullable != null)
				return Convert(token, nullable);
			if (type == typeof(string))
				return Text(token);
			if (type.IsEnum)
				return EnumValue(token, type);
			if (type.IsPrimitive || type == typeof(decimal))
				return Scalar(token, type);
			if (type.IsArray)
			{
				var items = Items(token);
				var array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(Convert(items[i], type.GetElementType()), i);
				return array;
			}
			var dictionaryTypes = DictionaryTypes(type);
			if (dictionaryTypes != null)
				return FillDictionary(token, type, dictionaryTypes[0], dictionaryTypes[1]);
			var listType = ListElementType(type);
			if (listType != null)
			{
				var list = (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(listType) : type);
				foreach (var item in Items(token))
					list.Add(Convert(item, listType));
				return list;
			}
			var obj = token as JObject;
			if (obj == null)
				throw new JsonSerializationException("Cannot read " + token.Type + " as " + type.Name + ".");
			var target = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			foreach (var pair in obj)
				SetMember(target, pair.Key, pair.Value);
			return target;
		}

		static object Untyped(JToken token)
		{
			if (token == null)
				return null;
			switch (token.Type)
			{
				case JTokenType.Object:
					var dictionary = new Dictionary<string, object>();
					foreach (var pair in (JObject)token)
						dictionary[pair.Key] = Untyped(pair.Value);
					return dictionary;
				case JTokenType.Array:
					var items = new List<object>();
					foreach (var item in token)
						items.Add(Untyped(item));
					return items.ToArray();
				case JTokenType.Integer:
					var number = ((JValue)token).Value;
					if (number is System.Numerics.BigInteger)
						return (double)(System.Numerics.BigInteger)number;
					long whole = System.Convert.ToInt64(number, CultureInfo.InvariantCulture);
					if (whole >= int.MinValue && whole <= int.MaxValue)
						return (int)whole;
					return whole;
				case JTokenType.Float:
					return System.Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return (string)token;
			}
		}

		/// <summary>Text of a scalar: numbers as written in invariant form, booleans as "true"/"false".</summary>
		static string Text(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.String:
					return (string)token;
				case JTokenType.Boolean:
					return (bool)token ? "true" : "false";
				case JTokenType.Integer:
				case JTokenType.Float:
					return System.Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
				default:
					return token.ToString(Formatting.None);
			}
		}

		static object Scalar(JToken token, Type type)
		{
			if (type == typeof(bool))
			{
				if (token.Type == JTokenType.Boolean)
					return (bool)token;
				if (token.Type == JTokenType.String)
				{
					var s = ((string)token).Trim();
					return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
				}
				return System.Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture) != 0.0;
			}
			object raw;
			if (token.Type == JTokenType.String)
			{
				var s = ((string)token).Trim();
				if (s.Length == 0)
					return Activator.CreateInstance(type);
				raw = IsIntegral(type) && s.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 ? (object)decimal.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture) : double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			else if (token.Type == JTokenType.Boolean)
				raw = (bool)token ? 1 : 0;
			else if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
				raw = ((JValue)token).Value;
			else
				throw new JsonSerializationException("Cannot read " + token.Type + " as " + type.Name + ".");
			if (IsIntegral(type) && raw is double)
				raw = Math.Round((double)raw);
			return System.Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
		}

		static bool IsIntegral(Type type)
		{
			return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)
				|| type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(sbyte);
		}

		static object EnumValue(JToken token, Type type)
		{
			if (token.Type == JTokenType.String)
			{
				var s = ((string)token).Trim();
				long n;
				if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
					return Enum.ToObject(type, n);
				return Enum.Parse(type, s, true);
			}
			return Enum.ToObject(type, System.Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture));
		}

		/// <summary>The items of an array; an object (as PHP writes a keyed list) gives its values in order.</summary>
		static List<JToken> Items(JToken token)
		{
			var items = new List<JToken>();
			if (token is JArray)
				items.AddRange(token);
			else if (token is JObject)
				foreach (var pair in (JObject)token)
					items.Add(pair.Value);
			else
				throw new JsonSerializationException("Cannot read " + token.Type + " as a list.");
			return items;
		}

		/// <summary>An array (as PHP writes an empty or numbered map) fills a dictionary under "0", "1"...</summary>
		static object FillDictionary(JToken token, Type type, Type keyType, Type valueType)
		{
			var dictionary = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : type, true);
			if (token is JObject)
			{
				foreach (var pair in (JObject)token)
					dictionary[Key(pair.Key, keyType)] = Convert(pair.Value, valueType);
			}
			else if (token is JArray)
			{
				int i = 0;
				foreach (var item in token)
					dictionary[Key((i++).ToString(CultureInfo.InvariantCulture), keyType)] = Convert(item, valueType);
			}
			else
				throw new JsonSerializationException("Cannot read " + token.Type + " as " + type.Name + ".");
			return dictionary;
		}

		static object Key(string key, Type keyType)
		{
			if (keyType == typeof(string) || keyType == typeof(object))
				return key;
			return Convert(new JValue(key), keyType);
		}

		static Type[] DictionaryTypes(Type type)
		{
			if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
				return type.GetGenericArguments();
			foreach (var i in type.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
					return i.GetGenericArguments();
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
				return new[] { typeof(string), typeof(object) };
			return null;
		}

		static Type ListElementType(Type type)
		{
			if (!type.IsGenericType)
				return null;
			var definition = type.GetGenericTypeDefinition();
			if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(IEnumerable<>) || definition == typeof(ICollection<>))
				return type.GetGenericArguments()[0];
			return null;
		}

		/// <summary>The public field or settable property of that name, nearest the type first.</summary>
		static void SetMember(object target, string name, JToken value)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
			for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				var field = t.GetField(name, flags);
				if (field != null && !field.IsInitOnly)
				{
					field.SetValue(target, Convert(value, field.FieldType));
					return;
				}
				var property = t.GetProperty(name, flags);
				if (property != null && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0)
				{
					property.SetValue(target, Convert(value, property.PropertyType));
					return;
				}
			}
		}
	}
}
