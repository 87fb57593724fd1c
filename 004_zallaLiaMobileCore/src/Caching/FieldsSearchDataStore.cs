/*
 * Keeps an in-memory table of previously entered values for each field definition. Build clears
 * the table and finds the type-0 field definitions the current user may see. It then loads up to
 * 1000 grouped non-empty values per definition from record fields and merges in record frame
 * values. AddFieldSearchDataFromFramesInRecord later merges one record's values into the same
 * table, and GetFieldSearchDataForDefinition reads it. Lookups return nothing until Build or a
 * merge has filled a key.
 */
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Roles;
using zallaLia.Mobile.Core.Services;
using MoreLinq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace zallaLia.Mobile.Core.Caching
{
    internal class FieldsSearchDataStore : IFieldsSearchStore
    {
        /// <summary>
        /// Row cap per field definition, passed as the second query parameter in Build.
        /// </summary>
        private const int Limit= 1000;

        readonly IDataContext _dataContext;
        readonly IRepository<Role> _rolesRepository;
        readonly IRecordRepository _recordRepo;
        /// <summary>
        /// Keyed by RecordFieldDefinitionID; each collection holds distinct values with a Count.
        /// </summary>
        readonly Dictionary<int, ICollection<FieldSearchData>> _dataToSearch;

        public FieldsSearchDataStore(IDataContext dataContext, IRepository<Role> rolesRepository, IRecordRepository recordRepo)
        {
            _dataContext = dataContext;
            _rolesRepository = rolesRepository;
            _recordRepo = recordRepo;
            _dataToSearch = new Dictionary<int, ICollection<FieldSearchData>>();
        }

        public void Build()
        {
            // The Clear here and the Distinct below keep Add from meeting an existing key. The ID
            // list repeats a definition when several roles cover the same record definition.
            _dataToSearch.Clear();


            var recordFieldDefinitions = GetRecordFieldDefinitionsForUserAndProject();

            foreach (var definitionId in recordFieldDefinitions.Distinct())
            {
                // Groups values case-insensitively after trimming, so "Red " and "red" become one
                // row with Count 2. Rows are ordered by the record's LastUpdated, then by field
                // ID, then by frequency.
                var searchData = _dataContext.UserDatabaseConnection.Query<FieldSearchData>(
                    @"
                       SELECT StringState, Count(StringState) as Count FROM RecordField 
                        JOIN Record ON Record.ID = RecordField.RecordID
                        WHERE StringState != '' AND RecordFieldDefinitionId = ? 
                        GROUP BY trim(StringState) COLLATE NOCASE 
                        ORDER BY Record.LastUpdated Desc, RecordField.ID Desc, Count(StringState) Desc

                        LIMIT ? ; ", definitionId, Limit);

                _dataToSearch.Add(definitionId, searchData);
            }

            // Frame values are merged after field values, so a frame value that matches an
            // existing entry raises its Count instead of adding a row.
            AddAditionalFrames();
        }

        /// <summary>
        /// System administrators, and any user holding a role with AllRecords, get every text field
        /// definition in the current project. Everyone else gets the text field definitions of the
        /// record definitions that their roles list.
        /// </summary>
        IEnumerable<int> GetRecordFieldDefinitionsForUserAndProject()
        {
            var session = Mvx.Resolve<ISessionContext>();

            var recordFieldDefinitionIds = new List<int>();

            if(session.CurrentUser.IsSystemAdministrator)
            {
				recordFieldDefinitionIds = GetAllRecordFieldDefintionsInProject(recordFieldDefinitionIds, session);
            }
            else
            {
                // Keeps only repository roles whose ID appears among the current user's role
                // assignments.
                var roles = _rolesRepository.All.Where(role => session.CurrentUser.Roles.Select(r => r.RoleID).Contains(role.ID));
                foreach (var role in roles)
                {
                    if (!role.AllRecords)
                    {
                        foreach (var recordDefinitionId in role.RoleRecordDefinitions.Select(r => r.RecordDefinitionID))
                        {
                            recordFieldDefinitionIds.AddRange(_dataContext.UserDatabaseConnection
                                .Query<RecordFieldDefinition>(@"
                                    Select * From RecordFieldDefinition 
                                    where Type = 0 AND RecordDefinitionId = ? 
                                    order by Id; ", recordDefinitionId)
                                .Select(v => v.ID));
                        }
                    }
                    else
                    {
                        // A role with AllRecords replaces any IDs gathered so far with the whole
                        // project's list, and the break stops at that role.
                        recordFieldDefinitionIds = GetAllRecordFieldDefintionsInProject(recordFieldDefinitionIds, session);

                        break;
                    }
                }
            }
            return recordFieldDefinitionIds;
        }

        /// <summary>
        /// Ignores the passed-in list and returns a new one holding the type-0 definitions of the
        /// current project's record definitions, ordered by ID.
        /// </summary>
        private List<int> GetAllRecordFieldDefintionsInProject(List<int> recordFieldDefinitionIds, ISessionContext session)
        {
            recordFieldDefinitionIds = _dataContext.UserDatabaseConnection
                .Query<RecordFieldDefinition>(@"
                        Select * From RecordFieldDefinition 
                        where Type = 0 AND RecordDefinitionId in ( 
                        Select ID From RecordDefinition 
                        where ProjectId = ? ) 
                        order by Id; ", session.CurrentProject.ID)
                .Select(v => v.ID)
                .ToList();

            return recordFieldDefinitionIds;
        }

        /// <summary>
        /// Joins each non-empty frame value through its form field to find its field definition,
        /// then merges the values one at a time.
        /// </summary>
        private void AddAditionalFrames()
        {
            // Add frame data.
            foreach (var v in _dataContext.UserDatabaseConnection.Query<FieldSearchData>(
                $@"
                        Select Value as StringState, RecordFieldDefinitionID 
                        From RecordFrameValue RFV, WorkFlowFormField WFF, RecordFieldDefinition RFD
                        where RFV.Value != '' AND RFV.FormFieldId = WFF.Id 
                        And RFD.Type = 0 And RFD.ID = WFF.RecordFieldDefinitionID "))
            {
                AddFieldSearchData(v);
            }
        }

        /// <summary>
        /// Matches values case-insensitively. With "Red"(3) and "Blue"(5) stored, adding "red"
        /// makes Red 4 and re-sorts by Count to Blue, Red. Adding "Green" appends it as given, and
        /// an unseen definition gets a new collection.
        /// </summary>
        private void AddFieldSearchData(FieldSearchData data)
        {
            if (_dataToSearch.ContainsKey(data.RecordFieldDefinitionID))
            {
                if (_dataToSearch[data.RecordFieldDefinitionID].Select(v => v.StringState.ToLower()).Contains(data.StringState?.ToLower()))
                {
                    _dataToSearch[data.RecordFieldDefinitionID].First(v => v.StringState.ToLower() == data.StringState?.ToLower()).Count++;

                    _dataToSearch[data.RecordFieldDefinitionID] = _dataToSearch[data.RecordFieldDefinitionID].OrderByDescending(v => v.Count).ToList();
                }
                else
                {
                    _dataToSearch[data.RecordFieldDefinitionID].Add(data);
                }
            }
            else
            {
                _dataToSearch.Add(data.RecordFieldDefinitionID, new Collection<FieldSearchData> { data });
            }
        }

        public void AddFieldSearchDataFromFramesInRecord(int recordId)
        {
            var values = _recordRepo.GetFieldSearchValues(recordId);

            foreach (var val in values)
            {
                AddFieldSearchData(val);
            }
        }

        public IEnumerable<FieldSearchData> GetFieldSearchDataForDefinition(int recordFieldDefinitionId)
        {
            if (_dataToSearch == null)
                return Enumerable.Empty<FieldSearchData>();

            if (!_dataToSearch.ContainsKey(recordFieldDefinitionId))
                return Enumerable.Empty<FieldSearchData>();

            var dataToSearch = _dataToSearch[recordFieldDefinitionId];

            // Returns the stored collection itself, not a copy; a later merge either adds to it or
            // swaps in a re-sorted list.
            return dataToSearch;
        }
    }
}
