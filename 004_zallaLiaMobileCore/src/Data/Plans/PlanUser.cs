/*
 * Records that one user can view one plan, as an indexed pair of user and plan ids in its own row.
 */
using zallaLia.Mobile.Core.Data.Records;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Plans
{
    public class PlanUser : IRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        public int UserID { get; set; }

        [Indexed]
        public int PlanID { get; set; }
    }
}
