using System;

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// The sync service answered that it is unavailable.
	/// </summary>
	public class ServiceUnavailableException : SyncClientException
	{
		public ServiceUnavailableException(string message)
			: base(message)
		{
		}
	}
}
