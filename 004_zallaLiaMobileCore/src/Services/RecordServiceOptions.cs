/*
 * Gives record-query criteria value equality, so two option objects with the same attachment flag,
 * date range, filter and display ID compare equal and produce the same hash. The == and !=
 * operators route through object.Equals, which reaches the Equals override.
 */
using System;
using zallaLia.Mobile.Core.Data;

namespace zallaLia.Mobile.Core.Services
{
	public class RecordServiceOptions
	{
		public bool OnlyThatNeedAttachmentDownload { get; set; }

		public DateTime? StartDate { get; set; }

		public DateTime? EndDate { get; set; }

		public RecordFilter Filter { get; set; }

		public string RecordDisplayID { get; set; }

		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}
			if (object.ReferenceEquals(other, this))
			{
				return true;
			}
			// An exact type match is required, so a derived-class instance never equals a
			// base-class one.
			if (other.GetType() != this.GetType())
			{
				return false;
			}

			RecordServiceOptions toCompare = (RecordServiceOptions)other;

			if (this.OnlyThatNeedAttachmentDownload != toCompare.OnlyThatNeedAttachmentDownload)
			{
				return false;
			}
			if (this.StartDate != toCompare.StartDate)
			{
				return false;
			}
			if (this.EndDate != toCompare.EndDate)
			{
				return false;
			}
			if (!(this.Filter == toCompare.Filter))
			{
				return false;
			}
			if (this.RecordDisplayID != toCompare.RecordDisplayID)
			{
				return false;
			}

			return true;
		}

		public static bool operator ==(RecordServiceOptions options1, RecordServiceOptions options2)
		{
			// object.Equals returns true when both are null and false when only one is, before
			// calling the override.
			return object.Equals(options1, options2);
		}

		public static bool operator !=(RecordServiceOptions options1, RecordServiceOptions options2)
		{
			return !(options1 == options2);
		}

		public override int GetHashCode()
		{
			int hashCode = this.OnlyThatNeedAttachmentDownload.GetHashCode();
			// Unset values add nothing, and XOR ignores order; when StartDate equals EndDate their
			// hashes cancel, leaving only the flag's hash.
			if (this.StartDate.HasValue)
			{
				hashCode ^= this.StartDate.GetHashCode();
			}
			if (this.EndDate.HasValue)
			{
				hashCode ^= this.EndDate.GetHashCode();
			}
			if (this.Filter != null)
			{
				hashCode ^= this.Filter.GetHashCode();
			}
			if (this.RecordDisplayID != null)
			{
				hashCode ^= this.RecordDisplayID.GetHashCode();
			}

			return hashCode;
		}
	}
}
