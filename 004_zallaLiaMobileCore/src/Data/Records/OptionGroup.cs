/*
 * A project-scoped option group row with a name and an integer type code. Values is an Ignore
 * collection that callers fill, ViewModelValues is built on demand by a resolved cache service,
 * and Project is loaded lazily from ProjectID.
 */
using System.Collections.Generic;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Services;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
    [NeverDeletedRemotely]
    public class OptionGroup : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Name { get; set; }

        [IgnoreIndexConvention]
        public int OptionGroupTypeID { get; set; }

        [Ignore]
        public OptionGroupType OptionGroupType
        {
            // The cast accepts any stored integer, so a code with no matching OptionGroupType
            // member still converts without an error.
            get { return ((OptionGroupType)OptionGroupTypeID); }
        }

        [ClientSideOnly]
        public bool IsDynamic { get; set; }

        [Indexed, SyncRoot]
        public int ProjectID { get; set; }

        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }

        [Ignore]
        public IEnumerable<OptionGroupValueViewModel> ViewModelValues
		{
			get
			{
				// Resolves the cache service through Mvx on every read and passes this group to
				// it, so nothing is cached on the instance itself.
				return Mvx.Resolve<IOptionGroupViewModelCacheService>().GetOptionGroupValueViewModels(this);
			}
		}

		[Ignore]
        public IEnumerable<OptionGroupValue> Values { get; set; }

        [Ignore]
        public Project Project
        {
            get
            {
                return LazyLoader.Getter<OptionGroup, Project>(this, (model) => model.ProjectID);
            }
        }
    }
}
