// Stand-in for the maker's web library: the body of a web-service request.
namespace Sytato.Utility.Net
{
	/// <summary>
	/// The content (body) of a web-service request.
	/// </summary>
	public class WebServiceContent
	{
		/// <summary>
		/// Creates content of the specified type from the first <paramref name="length"/> bytes of <paramref name="data"/>.
		/// </summary>
		public static WebServiceContent Create(string contentType, byte[] data, long length)
		{
			return new WebServiceContent(contentType, data, length);
		}

		private WebServiceContent(string contentType, byte[] data, long length)
		{
			ContentType = contentType;
			Data = data;
			Length = length;
		}

		/// <summary>
		/// The MIME type of the content.
		/// </summary>
		public string ContentType { get; }

		/// <summary>
		/// The bytes of the content.
		/// </summary>
		public byte[] Data { get; }

		/// <summary>
		/// The number of bytes of <see cref="Data"/> that are sent.
		/// </summary>
		public long Length { get; }
	}
}
