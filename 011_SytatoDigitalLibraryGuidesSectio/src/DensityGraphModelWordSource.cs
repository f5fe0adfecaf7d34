/*
 * Immutable pair of a word and a resource identifier, set once in the constructor and exposed
 * through read-only properties.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
	public class DensityGraphModelWordSource
	{
		private readonly string m_strWord;
		private readonly string m_strResourceId;

		public DensityGraphModelWordSource(string strWord, string strResourceId)
		{
			m_strWord = strWord;
			m_strResourceId = strResourceId;
		}

		public string Word
		{
			get { return m_strWord; }
		}

		public string ResourceId
		{
			get { return m_strResourceId; }
		}
	}
}
