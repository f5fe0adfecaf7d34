/*
 * Sync item carrying one preference value as a JSON token; null and JSON null are stored alike,
 * and copies are deep-cloned.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lorvinix.Sync;

namespace Lorvinix.Preferences
{
	public class PreferencesSyncItem : SyncItem
	{
		public PreferencesSyncItem()
		{
		}

		[JsonProperty( "val", NullValueHandling = NullValueHandling.Include )]
		public JToken Value
		{
			get { return m_value ?? new JValue( (Object) null ); }
			// Stores both null and a JSON null token as null; the getter turns that into a JSON
			// null value, so callers never get null.
			set { m_value = value == null || value.Type == JTokenType.Null ? null : value; }
		}

		public new PreferencesSyncItem Clone()
		{
			return (PreferencesSyncItem) CloneCore();
		}

		protected override Boolean IsEquivalentToCore( SyncItem other )
		{
			PreferencesSyncItem otherAsType = other as PreferencesSyncItem;
			if (otherAsType == null)
				return false;

			var thisAsObject = m_value as JObject;
			var otherAsObject = otherAsType.m_value as JObject;
			// Two JSON objects where either one is empty are equal only if both are empty;
			// otherwise the values are compared with DeepEquals.
			if(thisAsObject != null && otherAsObject != null)
			{
				if(thisAsObject.Count == 0 || otherAsObject.Count == 0)
				{
					return thisAsObject.Count == otherAsObject.Count;
				}
			}

			return JToken.DeepEquals( m_value, otherAsType.m_value );
		}

		protected override SyncItem CloneCore()
		{
			return new PreferencesSyncItem( this );
		}

		protected override void ValidateCore()
		{
		}

		private PreferencesSyncItem( PreferencesSyncItem info )
			: base( info )
		{
			// Deep-clones the token so the copy shares no mutable JSON with the original.
			m_value = info.m_value != null ? info.m_value.DeepClone() : null;
		}

		private JToken m_value;
	}
}
