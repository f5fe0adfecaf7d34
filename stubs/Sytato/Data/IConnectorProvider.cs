// Stand-in for the maker's data library: gives a new connector to one database on each call.
using System;

namespace Sytato.Utility.Data
{
	/// <summary>
	/// Gives connectors to one database.
	/// </summary>
	public interface IConnectorProvider : IDisposable
	{
		/// <summary>
		/// Creates a new connector; the caller disposes it.
		/// </summary>
		IConnector CreateConnector();
	}
}
