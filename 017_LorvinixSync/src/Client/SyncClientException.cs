using System;

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// A sync service call failed; a transport failure is kept as the inner exception.
	/// </summary>
	public class SyncClientException : Exception
	{
		public SyncClientException(string message)
			: base(message)
		{
		}

		public SyncClientException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
