/*
 * Exposes the configuration database connection and the model types it holds, with calls to ensure
 * setup and to close it.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Database;
using System;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Connections
{
	public interface IConfigurationDatabaseManager
	{
		IEnumerable<Type> ContainedTypes { get; }
		IDomeSqliteConnection Connection { get; }
		void EnsureConfigurationDatabaseSetup();
		void CloseConnection();
	}
}
