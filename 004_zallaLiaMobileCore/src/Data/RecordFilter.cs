/*
 * Tracks which record definitions and which option-group values are picked for filtering records.
 * Adding a value also registers its record definition. Definition IDs are deduplicated; values are
 * not. A filter is valid once at least one definition is selected. Equality and hashing treat both
 * lists as sets, so order and repeats don't matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.ViewModels.Filtering;
using zallaLia.Mobile.Core.Data.Records;
using Cirrious.CrossCore;

namespace zallaLia.Mobile.Core.Data
{
	public class RecordFilter
	{

		public List<Int32> SelectedRecordDefinitions { get; private set; }
		public List<FilterItem> SelectedValues { get; private set; }
		
		public Boolean IsValid()
		{
			return SelectedRecordDefinitions.Any ();
		}
		
		public void AddRecordDefinition(FilterRecordDefinition definition)
		{
			if (!SelectedRecordDefinitions.Contains(definition.RecordDefinitionID))
			{
				SelectedRecordDefinitions.Add(definition.RecordDefinitionID);
			}
		}
		
		public void AddRecordDefinition(RecordDefinition definition)
		{
			if (!SelectedRecordDefinitions.Contains(definition.ID))
			{
				SelectedRecordDefinitions.Add(definition.ID);
			}
		}

		public void AddOptionGroupValue(OptionGroupValueMap mapping)
		{
			// Values are appended even if already present; Equals and GetHashCode ignore the
			// repeats.
			SelectedValues.Add(new FilterItem () 
			{
				ObjectID = mapping.Value.ObjectID,
				FieldDefinitionID = mapping.FieldDefinitionID,
				OptionGroupID = mapping.OptionGroup.OptionGroupID,
				OptionGroupTypeID = mapping.OptionGroup.OptionGroupType.ID
			});
			if (!SelectedRecordDefinitions.Contains(mapping.RecordDefinitionID))
			{
				SelectedRecordDefinitions.Add(mapping.RecordDefinitionID);
			}
		}
		
		public void AddOptionGroupValues(IEnumerable<OptionGroupValueMap> mappings)
		{
			foreach (OptionGroupValueMap mapping in mappings)
			{
				AddOptionGroupValue(mapping);
			}
		}

		public RecordFilter ()
		{
			SelectedRecordDefinitions = new List<Int32>();
			SelectedValues = new List<FilterItem>();
		}

		/// <summary>
		/// Groups come out in order of first appearance, e.g. values with OptionGroupID 3, 5, 3
		/// give [[v1, v3], [v2]].
		/// </summary>
		public FilterItem[][] ValueGroups
		{
			get
			{
				// Return our data structured as an array of arrays, one per option group.
				return SelectedValues
					.GroupBy(value => value.OptionGroupID)
					.Select(group => group.ToArray())
					.ToArray();
			}
		}
		

		public override Boolean Equals (Object other)
		{
			if (other == null)
			{
				return false;
			}
			if (other == this)
			{
				return true;
			}

			// Comparing exact runtime types means an instance of a subclass never equals a plain
			// RecordFilter.
			if (other.GetType () != this.GetType ())
			{
				return false;
			}
			RecordFilter otherFilter = (RecordFilter)other;
			return (IsSetEqual(SelectedRecordDefinitions, otherFilter.SelectedRecordDefinitions) && 
			       IsSetEqual(SelectedValues, otherFilter.SelectedValues));
					
		}
		
		public static bool operator == (RecordFilter filter1, RecordFilter filter2)
		{
			// Object.Equals returns true for two nulls and false when only one is null; otherwise
			// it calls the Equals override.
			return Object.Equals (filter1, filter2);
		}
		
		public static bool operator != (RecordFilter filter1, RecordFilter filter2)
		{
			return !(filter1 == filter2);
		}
			
		public override Int32 GetHashCode()
		{
		  Int32 hash = "salt".GetHashCode();

		  if (SelectedRecordDefinitions != null)
		  {
		    // Distinct is required because XOR cancels pairs: IDs 4, 4 would leave the seed
		    // unchanged, while Equals treats [4, 4] the same as [4].
		    foreach (Int32 id in SelectedRecordDefinitions.Distinct())
		    {
		      hash ^= id.GetHashCode();
		    }
		  }
		  if (SelectedValues != null)
		  {
		    foreach (FilterItem item in SelectedValues.Distinct())
		    {
		      hash ^= item.GetHashCode();
		    }
		  }

		  return hash;
		}		
		
		/// <summary>
		/// Ignores order and duplicates, e.g. [1, 2, 2] and [2, 1] compare equal.
		/// </summary>
		private static Boolean IsSetEqual<T>(IEnumerable<T> first, IEnumerable<T> second)
		{
			HashSet<T> firstSet = new HashSet<T>(first);
			return firstSet.SetEquals(second);
		}

	}
}
