/*
 * Finds links between option values stored in the OptionGroupValueMapping table of the user
 * database. Each mapping row pairs two values, and either one can be the starting side. Queries
 * run as raw SQL on the data context's connection, and option view models are matched through
 * their ObjectID against the SyncID column. HasMappings answers yes or no for a field,
 * GetOptionGroupsRelatedToFieldValues returns the option groups on the far side of any mapping,
 * and GetMappedValuesForField returns the far-side values themselves. GetMappedValuesForForm first
 * filters the form's fields with FieldCanBeMapped, so the checks in GetMappedValuesForField never
 * throw on that path.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Services
{
    internal class OptionGroupValueMappingService : IOptionGroupValueMappingService
    {
        #region Fields

        private readonly IDataContext _context;
        /// <summary>
        /// Loads the full OptionGroup for each group ID found by
        /// GetOptionGroupsRelatedToFieldValues.
        /// </summary>
        private readonly IRepository<OptionGroup> _optionGroupRepository;

        #endregion

        #region Constructors

        public OptionGroupValueMappingService(IDataContext context, IRepository<OptionGroup> optionGroupRepository)
        {
            _context = context;
            _optionGroupRepository = optionGroupRepository;
        }

        #endregion

        #region IOptionGroupValueMappingService

        /// <summary>
        /// Runs one count query per option value and returns true at the first value that takes
        /// part in any mapping, so later values are not queried. A field with no option values
        /// returns false.
        /// </summary>
        public bool HasMappings(FormFieldViewModel field)
        {
            if (field.FieldType != FieldType.Option)
            {
                return false;
            }

            foreach (OptionGroupValueViewModel option in field.OptionValues)
            {
                // The join accepts the value on either side of a mapping, and the option's
                // ObjectID is compared with the value's SyncID, not its ID.
                if (_context.UserDatabaseConnection.ExecuteScalar<int>(
                    @"
                                SELECT COUNT(*)

                                FROM OptionGroupValueMapping

                                LEFT JOIN OptionGroupValue ON 
                                (
                                    OptionGroupValue.ID = OptionGroupValueMapping.OptionGroupValue1ID
                                    OR
                                    OptionGroupValue.ID = OptionGroupValueMapping.OptionGroupValue2ID
                                )

                                WHERE
                                OptionGroupValue.SyncID = ?
                                GROUP BY OptionGroupValueMapping.ID
                            ",
                    option.ObjectID) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Throws instead of returning an empty list when the field is not an option field or when
        /// its option group type ID differs from 1.
        /// </summary>
        public IEnumerable<OptionGroup> GetOptionGroupsRelatedToFieldValues(FormFieldViewModel field)
        {
            if (field.FieldType != FieldType.Option)
            {
                throw new InvalidOperationException("Mappings not available for non-option fields.");
            }

            if (field.OptionGroupViewModel.OptionGroup.OptionGroupTypeID != 1)
            {
                throw new InvalidOperationException("Mappings are only available for string type option groups.");
            }

            // Each value can sit on either side of a mapping, so a mapping is joined on either side
            // and the CASE picks the side that is not the field's own value. DISTINCT keeps each
            // group ID once.
            string query = $@"
                SELECT DISTINCT
                    Value1.OptionGroupID AS GroupID
                FROM RecordFieldDefinition
                JOIN OptionGroup ON RecordFieldDefinition.OptionGroupID = OptionGroup.ID
                JOIN OptionGroupValue ON OptionGroupValue.OptionGroupID = OptionGroup.ID
                LEFT JOIN OptionGroupValueMapping AS Mapping1 ON (Mapping1.OptionGroupValue1ID = OptionGroupValue.ID OR Mapping1.OptionGroupValue2ID = OptionGroupValue.ID)
                LEFT JOIN OptionGroupValue AS Value1 ON Value1.ID = CASE WHEN Mapping1.OptionGroupValue1ID = OptionGroupValue.ID THEN Mapping1.OptionGroupValue2ID ELSE Mapping1.OptionGroupValue1ID END
                WHERE RecordFielddefinition.ID = {field.RecordFieldDefinitionID}
                ";

            // The LEFT JOINs also yield rows for values with no mapping, whose group column is
            // NULL. Only rows with a nonzero GroupID go on to the repository lookup.
            List<OptionGroupIDHolder> mappingResults = _context.UserDatabaseConnection
                .Query<OptionGroupIDHolder>(query)
                .Where(x => x.GroupID != 0).ToList();

            List<OptionGroup> mappedFields = new List<OptionGroup>();

            // Each distinct group ID costs one repository Get, and the list keeps the order in
            // which the query returned the IDs.
            foreach (var mapping in mappingResults)
            {
                mappedFields.Add(_optionGroupRepository.Get(mapping.GroupID));
            }

            return mappedFields;
        }

        /// <summary>
        /// Values reached from several fields, or from several options of one field, are kept once,
        /// by RecordComparer equality.
        /// </summary>
        public IEnumerable<OptionGroupValue> GetMappedValuesForForm(FormViewModel form)
        {
            List<OptionGroupValue> mappedValues = new List<OptionGroupValue>();

            // Only fields passing FieldCanBeMapped are queried. The exceptions in
            // GetMappedValuesForField are therefore not reached here, and no field sends an empty
            // ID list.
            foreach (var field in form.Sections.SelectMany(section => section.Fields).Where(FieldCanBeMapped))
            {
                mappedValues.AddRange(GetMappedValuesForField(field));
            }

            return mappedValues.Distinct(new RecordComparer<OptionGroupValue>());
        }

        /// <summary>
        /// The short-circuit order matters: the option group is read only once the field is known
        /// to be an option field. Requiring at least one option value keeps the IN list of
        /// GetMappedValuesForField from being empty.
        /// </summary>
        public bool FieldCanBeMapped(FormFieldViewModel field)
        {
            return field.FieldType == FieldType.Option
                && field.OptionValues.Any()
                && field.OptionGroupViewModel.OptionGroup.OptionGroupTypeID == OptionGroupType.String.ID;
        }

        public IEnumerable<OptionGroupValue> GetMappedValuesForField(FormFieldViewModel field)
        {
            if (field.FieldType != FieldType.Option)
            {
                throw new InvalidOperationException("Mappings not available for non-option fields.");
            }

            if (field.OptionGroupViewModel.OptionGroup.OptionGroupTypeID != OptionGroupType.String.ID)
            {
                throw new InvalidOperationException("Mappings are only available for string type option groups.");
            }

            List<OptionGroupValue> groupValues = new List<OptionGroupValue>();

            // Builds the IN list from the options' ObjectIDs. For example, ObjectIDs 5 and 9 give
            // the text "5, 9" and the clause IN (5, 9).
            string objectIDs = string.Join(", ", field.OptionValues.Select(x => x.ObjectID));

            // From each of the field's values, the query follows every mapping that touches it. It
            // then picks the value on the same mapping whose SyncID differs from the starting
            // value's SyncID, which is the far side.
            var queryText = string.Format(@"SELECT MappingValues.*
                                FROM OptionGroupValue
                                LEFT JOIN OptionGroup on OptionGroupValue.OptionGroupID = OptionGroup.ID
                                JOIN OptionGroupValueMapping ON 
                                (
                                    OptionGroupValueMapping.OptionGroupValue1ID = OptionGroupValue.ID
                                    OR
                                    OptionGroupValueMapping.OptionGroupValue2ID = OptionGroupValue.ID
                                )
                                JOIN OptionGroupValue AS MappingValues ON 
                                (
                                    (
                                        OptionGroupValueMapping.OptionGroupValue1ID = MappingValues.ID
                                        OR
                                        OptionGroupValueMapping.OptionGroupValue2ID = MappingValues.ID
                                    )
                                    AND
                                    MappingValues.SyncID <> OptionGroupValue.SyncID
                                )
                                WHERE 
                                OptionGroupValue.SyncID = OptionGroupValue.SyncID
                                AND OptionGroupValue.SyncID in ({0})", objectIDs);

            // get mapped option group values
            groupValues.AddRange(_context.UserDatabaseConnection
                .Query<OptionGroupValue>(queryText));

            // A far-side value reached from two of the field's options appears only once.
            return groupValues.Distinct(new RecordComparer<OptionGroupValue>());
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Row shape for the group ID query; the column alias GroupID matches this property name.
        /// </summary>
        public struct OptionGroupIDHolder
        {
            public int GroupID { get; set; }
        }

        #endregion
    }
}
