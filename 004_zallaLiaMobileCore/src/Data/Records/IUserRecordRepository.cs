/*
 * Maintains a user record table: creates and clears it, adds entries by sync ID singly or in bulk,
 * and checks a record ID.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Records
{
	public interface IUserRecordRepository
	{
		void CreateUserRecordTable();
		
		void AddUserRecord(int syncID);
		
		void Clear();
		
		void AddAllUserRecords(IEnumerable<int> syncIds);

		void AddUserRecord(IEnumerable<int> syncIds);

		void AddLocalRecords();

		bool IsUserRecordExistent(int recordId);
	}
}
