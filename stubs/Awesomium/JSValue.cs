// Stand-in for the browser engine (Awesomium.Mono): JavaScript values, objects and callbacks passed between the
// page and the host.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Awesomium.Mono
{
	/// <summary>
	/// A JavaScript value.
	/// </summary>
	public sealed class JSValue
	{
		/// <summary>
		/// A null value.
		/// </summary>
		internal JSValue()
		{
			Type = JSValueType.Null;
		}

		/// <summary>
		/// An integer value.
		/// </summary>
		public JSValue(int value)
		{
			Type = JSValueType.Integer;
			m_value = value;
		}

		/// <summary>
		/// A number value.
		/// </summary>
		public JSValue(double value)
		{
			Type = JSValueType.Double;
			m_value = value;
		}

		/// <summary>
		/// A string value.
		/// </summary>
		public JSValue(string value)
		{
			Type = JSValueType.String;
			m_value = value;
		}

		/// <summary>
		/// A boolean value.
		/// </summary>
		public JSValue(bool value)
		{
			Type = JSValueType.Boolean;
			m_value = value;
		}

		/// <summary>
		/// An object value.
		/// </summary>
		public JSValue(JSObject value)
		{
			Type = JSValueType.Object;
			m_value = value;
		}

		/// <summary>
		/// An array value.
		/// </summary>
		public JSValue(JSValue[] value)
		{
			Type = JSValueType.Array;
			m_value = value;
		}

		/// <summary>
		/// The type of the value.
		/// </summary>
		public JSValueType Type { get; }

		/// <summary>
		/// The value as a boolean, converted as JavaScript does.
		/// </summary>
		public bool ToBoolean()
		{
			switch (Type)
			{
			case JSValueType.Null:
				return false;
			case JSValueType.Boolean:
				return (bool) m_value;
			case JSValueType.Integer:
			case JSValueType.Double:
				double number = ToDouble();
				return number != 0 && !double.IsNaN(number);
			case JSValueType.String:
				return ((string) m_value).Length != 0;
			default:
				return true;
			}
		}

		/// <summary>
		/// The value as an integer (a number is truncated; anything else not a number is 0).
		/// </summary>
		public int ToInteger()
		{
			double number = ToDouble();
			return double.IsNaN(number) || double.IsInfinity(number) ? 0 : (int) number;
		}

		/// <summary>
		/// The value as a number.
		/// </summary>
		public double ToDouble()
		{
			switch (Type)
			{
			case JSValueType.Boolean:
				return (bool) m_value ? 1 : 0;
			case JSValueType.Integer:
				return (int) m_value;
			case JSValueType.Double:
				return (double) m_value;
			case JSValueType.String:
				return double.TryParse((string) m_value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : double.NaN;
			case JSValueType.Null:
				return 0;
			default:
				return double.NaN;
			}
		}

		/// <summary>
		/// The value as a string.
		/// </summary>
		public override string ToString()
		{
			switch (Type)
			{
			case JSValueType.Null:
				return "null";
			case JSValueType.Boolean:
				return (bool) m_value ? "true" : "false";
			case JSValueType.Integer:
			case JSValueType.Double:
				return ToDouble().ToString("R", CultureInfo.InvariantCulture);
			case JSValueType.Array:
				return string.Join(",", Array.ConvertAll((JSValue[]) m_value, x => x == null ? "" : x.ToString()));
			case JSValueType.Object:
				return "[object Object]";
			default:
				return (string) m_value;
			}
		}

		/// <summary>
		/// The object of an object value, else null.
		/// </summary>
		public JSObject GetObject()
		{
			return m_value as JSObject;
		}

		/// <summary>
		/// The items of an array value, else null.
		/// </summary>
		public JSValue[] GetArray()
		{
			return m_value as JSValue[];
		}

		readonly object m_value;
	}

	/// <summary>
	/// A JavaScript object: named values.
	/// </summary>
	public sealed class JSObject
	{
		/// <summary>
		/// The value of a property; null if it is not set.
		/// </summary>
		public JSValue this[string key]
		{
			get { return m_properties.TryGetValue(key, out JSValue value) ? value : null; }
			set { m_properties[key] = value; }
		}

		/// <summary>
		/// The names of the properties.
		/// </summary>
		public ICollection<string> Keys
		{
			get { return m_properties.Keys; }
		}

		readonly Dictionary<string, JSValue> m_properties = new Dictionary<string, JSValue>();
	}

	/// <summary>
	/// The arguments of a call from the page to a host callback.
	/// </summary>
	public sealed class JSCallbackEventArgs : EventArgs
	{
		internal JSCallbackEventArgs(JSValue[] arguments)
		{
			Arguments = arguments;
		}

		/// <summary>
		/// The arguments of the call.
		/// </summary>
		public JSValue[] Arguments { get; }
	}

	/// <summary>
	/// A host callback that the page calls as a function of a global object.
	/// </summary>
	public delegate void JSCallback(object sender, JSCallbackEventArgs e);
}
