/*
 * Defines the SQLite rows kept on the device for signed-in users, their projects and project
 * membership, plus per-project sync timings, key/value settings, an in-memory role permission
 * check and the ForeignKey attribute that the other model files use to mark a column pointing at
 * another table's row. Collection properties marked Ignore are not columns, so after a row is read
 * they stay null until other code assigns them. ID columns with AutoIncrement are local keys
 * handed out by SQLite, kept apart from server-side IDs such as UserID and ProjectID.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Data.Roles;
using Cirrious.CrossCore;
using SQLite;
using System;

namespace zallaLia.Mobile.Core.Data.Local
{
    public class UserProfile : IRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string ServerName { get; set; }
        public string Pin { get; set; }
        public string AuthenticationToken { get; set; }
        [IgnoreIndexConvention]
        public int UserID { get; set; } // The server side version of the user's ID
        /// <summary>
        /// This is used to keep the local user separate from the 
        /// other users
        /// </summary>
        [Ignore]
        public string GetDatabaseKey => $"{ID}.sqlite";
    }

    /// <summary>
    /// Plain object rather than a table row. The constructor starts both lists empty, so a new
    /// instance grants nothing until AllRecords is set or IDs are added.
    /// </summary>
    public class CachedRoleData
    {
        public CachedRoleData()
        {
            WriteableOptionGroups = new List<int>();
            WriteableRecordDefinitions = new List<int>();
        }
        public bool AllRecords { get; set; }
        public List<int> WriteableRecordDefinitions { get; set; }
        public List<int> WriteableOptionGroups { get; set; }

        /// <summary>
        /// Checks AllRecords, then the record definition, then the option group, and returns on the
        /// first match. Write access to a record definition therefore grants any option group
        /// passed with it. Example: with AllRecords false, WriteableRecordDefinitions {3} and
        /// WriteableOptionGroups {7}, (3, 9) is true, (5, 7) is true and (5, 9) is false.
        /// </summary>
        public bool HasAccessToOptionGroup(int recordDefinition, int optionGroup)
        {
            if (AllRecords) return true;
            if (WriteableRecordDefinitions.Contains(recordDefinition)) return true;
            if (WriteableOptionGroups.Contains(optionGroup)) return true;
            return false;
        }
    }
    /// <summary>
    /// One row per project. ProjectID is the primary key without AutoIncrement, so the caller
    /// supplies it, and a second row with the same ProjectID cannot be inserted as a new row.
    /// </summary>
    public class LastSyncInfo
    {
        [PrimaryKey]
        public int ProjectID { get; set; }
        public string ProjectName { get; set; }
        public DateTime LastSyncDateTime { get; set; }
        public int SyncStartDelta { get; set; }
        public int SyncEndDelta { get; set; }
        public int BinarySyncDuration { get; set; }
        public int DbTranSyncDuration { get; set; }
        public int RecordSyncDuration { get; set; }
        public int PlanAssetSyncDuration { get; set; }
    }

    /// <summary>
    /// Key is indexed for lookups but not declared unique, so the schema allows several rows with
    /// the same Key.
    /// </summary>
    public class ConfigurationVariable : IRecord
    {
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }

        [Indexed]
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class ForeignKeyAttribute : Attribute
    {
        /// <summary>
        /// Shorthand for a reference to the target type's ID column. RequiresAccessor starts true
        /// and can be switched off with a named argument, as WorkflowNode does.
        /// </summary>
        public ForeignKeyAttribute(Type type) : this(type, "ID")
        {
        }

        public ForeignKeyAttribute(Type type, string columnName)
        {
            Type = type;
            ColumnName = columnName;
            RequiresAccessor = true;
        }

        public Type Type { get; private set; }
        public string ColumnName { get; private set; }
        public bool RequiresAccessor { get; set; }
    }

    public class Project : IRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        public int UserProfileID { get; set; }

        public string Name { get; set; }
        public string AccountName { get; set; }

        [IgnoreIndexConvention]
        public int ProjectID { get; set; }

        public int SyncDelta { get; set; }
        public bool IsArchived { get; set; }

        /// <summary>
        /// Ignore keeps these collections out of the Project table, so loading a project never
        /// fills them.
        /// </summary>
        [Ignore]
        public IEnumerable<ProjectUser> ProjectUsers { get; set; }

        [Ignore]
        public IEnumerable<Workflows.Workflow> Workflows { get; set; }

        [Ignore]
        public IEnumerable<Role> Roles { get; set; }

        [Ignore]
        public IEnumerable<zallaLia.Mobile.Core.Dashboards.MobileDashboard> Dashboards { get; set; }

        [Ignore]
        public IEnumerable<Data.Calendars.CalendarView> Calendars { get; set; }

        [Ignore]
        public IEnumerable<Data.Steps.StepDefinition> StepDefinitions { get; set; }
    }


    [IgnoreServerProperty("IsFavourite")]
    [IgnoreServerProperty("Colour")]
    [IgnoreServerProperty("UserID")]
    [IgnoreServerProperty("SmallMenuPreference")]
    [IgnoreServerProperty("DefaultReportPresetID")]
    [IgnoreServerProperty("Disabled")]
    public class ProjectUser : IRecord, Records.ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Records.SyncRoot]
        [ForeignKey(typeof(Project))]
        [Indexed]
        public int ProjectID { get; set; }
        
        [ClientSideOnly()]
        public string FirstName { get; set; }
        [ClientSideOnly()]
        public string LastName { get; set; }
        [ClientSideOnly()]
        public string EmailAddress { get; set; }
        [ClientSideOnly()]
        public string CompanyName { get; set; }
        [ClientSideOnly()]
        public bool IsSystemAdministrator { get; set; }
        [ClientSideOnly()]
        public DateTime LastSynced { get; set; }

        [Ignore]
        public IEnumerable<ProjectUserRole> Roles { get; set; }
        public bool IsAdministrator { get; set; }

        [ClientSideOnly()]
        [Indexed]
        public int UserSyncID { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
    }
}
