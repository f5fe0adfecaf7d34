using System;
using System.Runtime.Serialization;

namespace Lorvinix.Sync
{
	/// <summary>
	/// Exception to be thrown by OnBeforeSubmit when the item is invalid in some way.
	/// Contains a <see cref="SyncError"/> property so users can process the exception generically.
	/// </summary>
	[Serializable]
	public class SyncItemException : Exception
	{
		public SyncItemException()
		{
		}

		public SyncItemException(string message)
			: base(message)
		{
		}

		public SyncItemException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// The message is taken from syncError.ErrorMessage, so syncError must not be null. Only
		/// this constructor sets SyncError; with the others it stays null.
		/// </summary>
		public SyncItemException(SyncError syncError)
			: base(syncError.ErrorMessage)
		{
			m_syncError = syncError;
		}

		public SyncError SyncError
		{
			get { return m_syncError; }
		}

		protected SyncItemException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		readonly SyncError m_syncError;
	}
}
