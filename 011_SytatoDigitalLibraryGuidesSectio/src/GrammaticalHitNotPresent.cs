/*
 * Holds a data type reference and a display message built from a resource title. Both are
 * validated and fixed in the constructor, then exposed through read-only properties.
 */
using System;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.Resources;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[Sytato.Utility.ObjectiveCVisible]
	public sealed class GrammaticalHitNotPresent : GrammaticalHitModel
	{
		public GrammaticalHitNotPresent(DataTypeReference dataTypeReference, string strResourceTitle)
		{
			if (dataTypeReference == null)
			{
				throw new ArgumentNullException("dataTypeReference");
			}
			if (strResourceTitle == null)
			{
				throw new ArgumentNullException("strResourceTitle");
			}
			// An empty title is rejected separately from null, but a whitespace-only title still
			// passes.
			if (strResourceTitle == String.Empty)
			{
				throw new ArgumentException("strResourceTitle must not be the empty string");
			}

			m_dataTypeReference = dataTypeReference;
			// The message is formatted once here by inserting the title into the resource format
			// string, so the property only returns the stored text.
			m_strDisplayMessage = String.Format(OurResources.GrammaticalHitNotPresent, strResourceTitle);
		}

		private readonly DataTypeReference m_dataTypeReference;
		private readonly string m_strDisplayMessage;

		public DataTypeReference Reference
		{
			get { return m_dataTypeReference; }
		}

		public string DisplayMessage
		{
			get { return m_strDisplayMessage; }
		}
	}
}
