// Stand-in for the maker's data library: a connector over one ADO.NET connection (SQLite here).
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Sytato.Utility.Data
{
	/// <summary>
	/// A connector over one ADO.NET connection, which it owns.
	/// </summary>
	public sealed class DbConnector : IConnector
	{
		/// <summary>
		/// Creates a connector over the connection (not yet open).
		/// </summary>
		public DbConnector(DbConnection connection)
		{
			m_connection = connection ?? throw new ArgumentNullException("connection");
		}

		public IDisposable OpenConnection()
		{
			if (m_connection.State == ConnectionState.Open)
				return Scope.Empty;
			m_connection.Open();
			return Scope.Create(CloseConnection);
		}

		public IDisposable BeginTransaction()
		{
			if (m_transaction != null)
				throw new InvalidOperationException("A transaction is already active.");
			m_transaction = m_connection.BeginTransaction();
			return Scope.Create(EndTransaction);
		}

		public void CommitTransaction()
		{
			if (m_transaction == null)
				throw new InvalidOperationException("No transaction is active.");
			m_transaction.Commit();
			m_transaction.Dispose();
			m_transaction = null;
		}

		public int ExecuteNonQuery(string sql, params object[] nameValuePairs)
		{
			using (DbCommand command = CreateCommand(sql, nameValuePairs))
				return command.ExecuteNonQuery();
		}

		public T ExecuteScalar<T>(string sql, params object[] nameValuePairs)
		{
			using (DbCommand command = CreateCommand(sql, nameValuePairs))
				return DataRecordUtility.ConvertValue<T>(command.ExecuteScalar());
		}

		public IDataReader ExecuteReader(string sql, params object[] nameValuePairs)
		{
			// the command stays alive with its reader; SQLite frees it when the reader closes
			return CreateCommand(sql, nameValuePairs).ExecuteReader();
		}

		public void Dispose()
		{
			EndTransaction();
			m_connection.Dispose();
		}

		private DbCommand CreateCommand(string sql, object[] nameValuePairs)
		{
			if (nameValuePairs != null && nameValuePairs.Length % 2 != 0)
				throw new ArgumentException("Parameters must be name/value pairs.", "nameValuePairs");

			DbCommand command = m_connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = m_transaction;
			for (int index = 0; nameValuePairs != null && index < nameValuePairs.Length; index += 2)
			{
				DbParameter parameter = command.CreateParameter();
				parameter.ParameterName = "@" + Convert.ToString(nameValuePairs[index], CultureInfo.InvariantCulture);
				parameter.Value = nameValuePairs[index + 1] ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
			return command;
		}

		private void EndTransaction()
		{
			if (m_transaction != null)
			{
				m_transaction.Rollback();
				m_transaction.Dispose();
				m_transaction = null;
			}
		}

		private void CloseConnection()
		{
			EndTransaction();
			m_connection.Close();
		}

		readonly DbConnection m_connection;
		DbTransaction m_transaction;
	}
}
