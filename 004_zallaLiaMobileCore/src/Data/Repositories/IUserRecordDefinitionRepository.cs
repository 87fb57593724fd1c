/*
 * User record definition repository that can create the table, clear it and add rows by ID.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Repositories
{
	public interface IUserRecordDefinitionRepository : IRepository<UserRecordDefinition>
	{
		void CreateUserRecordDefinitionTable();

		void ClearTable();

		void AddUserRecordDefinition(IEnumerable<int> ids);
	}
}
