/*
 * Represents one selectable choice in the lists that OptionGroupType.GetViewModels builds. Its
 * identity is ObjectID plus OptionGroupID, and Description and Selected take no part in it. It
 * applies that identity both through its own Equals and GetHashCode overrides and as an
 * IEqualityComparer.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.ViewModels.Filtering;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class OptionGroupValueViewModel : IEqualityComparer<OptionGroupValueViewModel>, ISelectable
    {
        protected bool Equals(OptionGroupValueViewModel other)
        {
            return ObjectID == other.ObjectID && OptionGroupID == other.OptionGroupID;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiplication wrap on overflow instead of throwing. For
                // example, ObjectID 5 and OptionGroupID 2 give 1985 ^ 2 = 1987.
                return (ObjectID * 397) ^ OptionGroupID;
            }
        }

        public int ObjectID { get; set; }
        public string Description { get; set; }
        public int OptionGroupID { get; set; }
        public bool Selected { get; set; }

        public void SetSelected(bool isSelected)
        {
            Selected = isSelected;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((OptionGroupValueViewModel) obj);
        }

        /// <summary>
        /// Unlike the override above, this comparer form does no null check on x or y.
        /// </summary>
        public bool Equals(OptionGroupValueViewModel x, OptionGroupValueViewModel y)
        {
            return x.ObjectID == y.ObjectID && x.OptionGroupID == y.OptionGroupID;
        }

        public int GetHashCode(OptionGroupValueViewModel obj)
        {
            // This hash differs from the override's but agrees with this comparer's Equals. For
            // example, 5 and 2 give 5 * 2 * 31 = 310, and any zero ID gives 0.
            return obj.ObjectID.GetHashCode() * obj.OptionGroupID.GetHashCode() * 31;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
