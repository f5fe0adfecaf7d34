/*
 * Holds a title and name pair for a grammatical relationships display option. Both values are set
 * once by the constructor and are only read afterward through the two properties.
 */
using Sytato.DigitalLibrary.Guides.Properties;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[Sytato.Utility.ObjectiveCVisible]
	public sealed class GrammaticalRelationshipsDisplayOption
	{
        private readonly string m_strTitle;
        private readonly string m_strName;
	
		public GrammaticalRelationshipsDisplayOption( string strTitle, string strName )
		{
			m_strTitle = strTitle;
			m_strName = strName;
		}

		public string Title
		{
			get { return m_strTitle; }
		}
		
		public string Name
		{
			get { return m_strName; }
		}
	}
}
