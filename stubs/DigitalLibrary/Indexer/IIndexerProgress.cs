// Stand-in for the desktop program (Sytato.SearchEngine): the progress of building one index.
namespace Sytato.SearchEngine
{
	/// <summary>
	/// The progress of building one index.
	/// </summary>
	public interface IIndexerProgress
	{
		/// <summary>
		/// Reports how many of the index's current documents are indexed.
		/// </summary>
		void SetIndexedDocuments(int count);
	}
}
