// Stand-in for the maker's utility library: an ordered string-to-string dictionary with a text form
// ("key=value&key=value", keys and values percent-encoded, so a whole parameters text can be one value).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Sytato.Utility
{
	/// <summary>
	/// Named string parameters, kept in the order they were added; <see cref="ToString"/> gives the text form
	/// that the text constructor reads.
	/// </summary>
	[JsonConverter(typeof(ParametersDictionaryJsonConverter))]
	public sealed class ParametersDictionary : IEnumerable<KeyValuePair<string, string>>
	{
		/// <summary>
		/// An empty dictionary.
		/// </summary>
		public ParametersDictionary()
		{
			m_pairs = new List<KeyValuePair<string, string>>();
		}

		/// <summary>
		/// Reads the text form; a part without '=' is a key with a null value.
		/// </summary>
		/// <exception cref="FormatException">A key stands twice.</exception>
		public ParametersDictionary(string text)
			: this()
		{
			if (string.IsNullOrEmpty(text))
				return;
			foreach (string strPart in text.Split('&'))
			{
				int nEquals = strPart.IndexOf('=');
				string strKey = Uri.UnescapeDataString(nEquals < 0 ? strPart : strPart.Substring(0, nEquals));
				string strValue = nEquals < 0 ? null : Uri.UnescapeDataString(strPart.Substring(nEquals + 1));
				if (ContainsKey(strKey))
					throw new FormatException("The parameter \"" + strKey + "\" stands more than once.");
				m_pairs.Add(new KeyValuePair<string, string>(strKey, strValue));
			}
		}

		internal ParametersDictionary(IEnumerable<KeyValuePair<string, string>> pairs)
		{
			m_pairs = pairs.ToList();
		}

		/// <summary>
		/// The number of parameters.
		/// </summary>
		public int Count => m_pairs.Count;

		/// <summary>
		/// The keys, in order.
		/// </summary>
		public IEnumerable<string> Keys => m_pairs.Select(x => x.Key);

		/// <summary>
		/// The value of a key.
		/// </summary>
		/// <exception cref="KeyNotFoundException">There is no such key.</exception>
		public string this[string key]
		{
			get
			{
				if (!TryGetValue(key, out string value))
					throw new KeyNotFoundException("No parameter \"" + key + "\".");
				return value;
			}
		}

		/// <summary>
		/// True if the key is there.
		/// </summary>
		public bool ContainsKey(string key)
		{
			return m_pairs.Any(x => x.Key == key);
		}

		/// <summary>
		/// Gets the value of a key, if it is there.
		/// </summary>
		public bool TryGetValue(string key, out string value)
		{
			foreach (KeyValuePair<string, string> pair in m_pairs)
			{
				if (pair.Key == key)
				{
					value = pair.Value;
					return true;
				}
			}
			value = null;
			return false;
		}

		/// <summary>
		/// The value of a key, or null when it is not there.
		/// </summary>
		public string GetValueOrDefault(string key)
		{
			return TryGetValue(key, out string value) ? value : null;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return m_pairs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// The text form, which the text constructor reads back.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in m_pairs)
			{
				if (sb.Length != 0)
					sb.Append('&');
				sb.Append(Uri.EscapeDataString(pair.Key));
				if (pair.Value != null)
					sb.Append('=').Append(Uri.EscapeDataString(pair.Value));
			}
			return sb.ToString();
		}

		readonly List<KeyValuePair<string, string>> m_pairs;

		private sealed class ParametersDictionaryJsonConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) => objectType == typeof(ParametersDictionary);

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				if (value == null)
					writer.WriteNull();
				else
					writer.WriteValue(value.ToString());
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return reader.TokenType == JsonToken.Null ? null : new ParametersDictionary((string) reader.Value);
			}
		}
	}

	/// <summary>
	/// Builds a <see cref="ParametersDictionary"/>, keeping the order of the parameters.
	/// </summary>
	public sealed class ParametersDictionaryBuilder
	{
		/// <summary>
		/// Adds a parameter.
		/// </summary>
		/// <exception cref="ArgumentException">The key was added before.</exception>
		public void Add(string key, string value)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (m_pairs.Any(x => x.Key == key))
				throw new ArgumentException("The parameter \"" + key + "\" was added before.", nameof(key));
			m_pairs.Add(new KeyValuePair<string, string>(key, value));
		}

		/// <summary>
		/// A dictionary of the parameters added so far.
		/// </summary>
		public ParametersDictionary ToParametersDictionary()
		{
			return new ParametersDictionary(m_pairs);
		}

		readonly List<KeyValuePair<string, string>> m_pairs = new List<KeyValuePair<string, string>>();
	}
}
