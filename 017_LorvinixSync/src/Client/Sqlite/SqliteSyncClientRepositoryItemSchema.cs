/*
 * Holds settable names for one table and for its id, state, revision number and deleted-flag
 * columns, with no logic or checks of its own.
 */
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Sytato.Utility;
using Sytato.Utility.Json;

namespace Lorvinix.Sync.Client.Sqlite {
	public class SqliteSyncClientRepositoryItemSchema {
		public string TableName { get; set; }
		public string IdColumnName { get; set; }
		public string StateColumnName { get; set; }
		public string RevisionNumberColumnName { get; set; }
		public string IsDeletedColumnName { get; set; }
	}
}
