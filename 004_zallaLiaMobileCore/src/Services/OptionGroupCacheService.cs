/*
 * Keeps an in-memory list of option groups read from the user database, each with its values
 * attached, and answers lookups by ID from it. The list is filled by RebuildCache, or lazily on
 * the first GetOptionGroup call.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using OptionGroup = zallaLia.Mobile.Core.Data.Records.OptionGroup;

namespace zallaLia.Mobile.Core.Services
{
    class OptionGroupCacheService : IOptionGroupCacheService
    {
        private readonly IDataContext _context;
        /// <summary>
        /// Null until RebuildCache first runs.
        /// </summary>
        private List<OptionGroup> _optionGroups;

        public OptionGroupCacheService(IDataContext context)
        {
            _context = context;
        }

        public void RebuildCache()
        {
            // Replaces the whole list, so a rebuild discards every previously cached group.
            _optionGroups = _context.UserDatabaseConnection.Query<OptionGroup>("SELECT * FROM OptionGroup;");

            foreach (var optionGroup in _optionGroups)
            {
                optionGroup.Values = _context.UserDatabaseConnection.DeferredQuery<OptionGroupValue>(
                    "SELECT * FROM OptionGroupValue WHERE OptionGroupID = ?;", optionGroup.ID);
            }

            CreateIndex();
        }

        private void CreateIndex()
        {
            // IF NOT EXISTS lets each rebuild run this again without error.
            _context.UserDatabaseConnection.Execute("CREATE INDEX IF NOT EXISTS RecordFile_StorageKey ON RecordFile (StorageKey);");
        }

        public OptionGroup GetOptionGroup(int optionGroupId)
        {
            if (_optionGroups == null)
            {
                RebuildCache();
            }

            // Single throws when no group, or more than one, has this ID.
            return _optionGroups.Single(optionGroup => optionGroup.ID == optionGroupId);
        }

        public List<OptionGroup> GetAll()
        {
            // Returns null if neither RebuildCache nor GetOptionGroup has run yet.
            return _optionGroups;
        }
    }
}
