/*
 * Adds an ID list, paging values and a sort field to the record service options, and gives the
 * combined options value equality so two searches with the same criteria compare equal. Equals
 * checks the shown fields one by one and compares the ID lists as sets. GetHashCode XORs the same
 * fields together.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data;

namespace zallaLia.Mobile.Core.Services
{
    public class RecordSearchOptions : RecordServiceOptions
    {
        public RecordSearchOptions ()
        {
            OrderByField = OrderByField.LastModifiedDate;
        }

        /// <summary>
        /// Copies only the base criteria listed here. IDs, Limit and Offset stay null, and the sort
        /// is reset to last-modified date whatever the source held.
        /// </summary>
        public RecordSearchOptions (RecordServiceOptions options)
        {
            OnlyThatNeedAttachmentDownload =    options.OnlyThatNeedAttachmentDownload;
            StartDate =                         options.StartDate;
            EndDate =                           options.EndDate;
            Filter =                            options.Filter;
            RecordDisplayID =                   options.RecordDisplayID;
            OrderByField =                      OrderByField.LastModifiedDate;
        }

        public IEnumerable<int> IDs { get; set; }
        public Int32? Limit { get; set; }

        public Int32? Offset { get; set; }

        public OrderByField OrderByField { get; set; }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            // optimization
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Ensure we're comparing the right type.
            if (other.GetType() != GetType ())
            {
                return false;
            }

            var options = (RecordSearchOptions)other;

            // IDs are compared as sets, so [1,2,2] equals [2,1], and a null list equals an empty
            // one.
            return
                Limit == options.Limit &&
                Offset == options.Offset &&
                OrderByField == options.OrderByField &&
                OnlyThatNeedAttachmentDownload == options.OnlyThatNeedAttachmentDownload &&
                StartDate == options.StartDate &&
                EndDate == options.EndDate &&
                Filter == options.Filter &&
                RecordDisplayID == options.RecordDisplayID &&
                CompareEnumerable (IDs, options.IDs);
        }

        public static bool operator == (RecordSearchOptions options1, RecordSearchOptions options2)
        {
            // object.Equals checks for reference equality and for null on either side before
            // calling the override, so comparing against null does not throw.
            return object.Equals (options1, options2);
        }

        public static bool operator != (RecordSearchOptions options1, RecordSearchOptions options2)
        {
           return !(options1 == options2);
        }

        public override int GetHashCode()
        {
            var hash = OnlyThatNeedAttachmentDownload.GetHashCode();

            if (StartDate.HasValue)
            {
                hash ^= StartDate.GetHashCode();
            }

            if (EndDate.HasValue)
            {
                hash ^= EndDate.GetHashCode();
            }

            if (Filter != null)
            {
                hash ^= Filter.GetHashCode();
            }

            if (IDs != null && IDs.Any())
            {
                // Distinct keeps the hash in line with set comparison. Under XOR, duplicates would
                // cancel, so [3,3] would contribute 0 while [3] contributes 3, and those two lists
                // compare equal.
                foreach (var id in IDs.Distinct())
                {
                    hash ^= id.GetHashCode();
                }
            }

            if (Limit.HasValue)
            {
                hash ^= Limit.GetHashCode();
            }

            if (Offset.HasValue)
            {
                hash ^= Offset.GetHashCode();
            }

            if (RecordDisplayID != null)
            {
                hash ^= RecordDisplayID.GetHashCode();
            }

            hash ^= OrderByField.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Null and empty lists are treated as the same. If only one side is empty, the result is
        /// false. Otherwise set equality ignores both order and duplicates.
        /// </summary>
        public bool CompareEnumerable (IEnumerable<int> A, IEnumerable<int> B)
        {
            if ((A == null || !A.Any ()) && (B == null || !B.Any ()))
            {
                return true;
            }

            if (A == null || !A.Any () || B == null || !B.Any ())
            {
                return false;
            }

            return new HashSet<int> (A).SetEquals (B);
        }
    }
}
