// Stand-in for the maker's utility library: stream helpers that the guide sections (011) use.
using System.IO;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for streams.
	/// </summary>
	public static class StreamUtility
	{
		/// <summary>
		/// A memory stream (at its start) with the rest of the stream's content.
		/// </summary>
		public static MemoryStream CopyToMemoryStream(Stream stream)
		{
			var memoryStream = new MemoryStream();
			stream.CopyTo(memoryStream);
			memoryStream.Position = 0;
			return memoryStream;
		}
	}
}
