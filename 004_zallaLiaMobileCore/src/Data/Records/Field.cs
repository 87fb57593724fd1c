/*
 * Abstract base for field records kept through SQLite attributes: an auto-increment ID, an indexed
 * link to a RecordFieldDefinition, typed state columns and indexed sync identifiers. OptionValues
 * is marked Ignore, so it is not a column and stays unset until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
	public abstract class Field : IRecord, ISyncObject
	{
		#region DB Fields

		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Indexed]
		[SyncForeignKey(typeof(RecordFieldDefinition))]
		public int RecordFieldDefinitionID { get; set; }

		#endregion

		#region Cached Fields

		/// <summary>
		/// IntState and DateState are nullable and read back as null when unset, while BoolState
		/// defaults to false.
		/// </summary>
		public int? IntState { get; set; }
		public string StringState { get; set; }
		public bool BoolState { get; set; }
        public DateTime? DateState { get; set; }
		public string UrlState { get; set; }

		#endregion


        [Ignore, IgnoreIndexConvention]
        public IEnumerable<RecordFieldOptionValue> OptionValues { get; set; } 

        #region Sync Fields

        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        #endregion
	}
}
