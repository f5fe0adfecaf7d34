// Stand-in for the maker's data library: a connector runs SQL on one database connection.
using System;
using System.Data;

namespace Sytato.Utility.Data
{
	/// <summary>
	/// Runs SQL on one database connection. Parameters are name/value pairs; the name is given without '@'.
	/// </summary>
	public interface IConnector : IDisposable
	{
		/// <summary>
		/// Opens the connection; disposing the result closes it.
		/// </summary>
		IDisposable OpenConnection();

		/// <summary>
		/// Begins a transaction; disposing the result rolls it back unless <see cref="CommitTransaction"/> was called.
		/// </summary>
		IDisposable BeginTransaction();

		/// <summary>
		/// Commits the current transaction.
		/// </summary>
		void CommitTransaction();

		/// <summary>
		/// Executes SQL and returns the number of rows affected.
		/// </summary>
		int ExecuteNonQuery(string sql, params object[] nameValuePairs);

		/// <summary>
		/// Executes SQL and returns the first column of the first row, converted to T (null or DBNull gives default(T)).
		/// </summary>
		T ExecuteScalar<T>(string sql, params object[] nameValuePairs);

		/// <summary>
		/// Executes SQL and returns a reader over its rows.
		/// </summary>
		IDataReader ExecuteReader(string sql, params object[] nameValuePairs);
	}
}
