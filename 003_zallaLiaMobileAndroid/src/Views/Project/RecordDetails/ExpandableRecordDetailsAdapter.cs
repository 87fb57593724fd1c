/*
 * Feeds an Android expandable list from a DetailedRecordViewModel. GroupCount and GetChildrenCount
 * come from its Sections and from each section's Fields, and both are read afresh on every call,
 * so after NotifyDataSetChanged the list shows whatever the view model holds at that moment. A
 * null view model, section list or field list counts as empty. Group rows are plain TextViews
 * holding the section title. Child rows are MvvmCross item views bound to the field, with the
 * layout picked from which of the field's values is set.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;
using zallaLia.Mobile.Android.Extensions;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.Project.RecordDetails
{
    /// <summary>
    /// The record's sections as groups and their fields as rows, with the same row layouts as
    /// RecordFieldsAdapter (image, hyperlink or plain).
    /// </summary>
    public class ExpandableRecordDetailsAdapter : BaseExpandableListAdapter
    {
        private readonly Context _context;
        private readonly DetailedRecordViewModel _viewModel;

        /// <summary>
        /// Keyed by group position; true for a section none of whose fields has a value, which
        /// stays collapsed.
        /// </summary>
        public IDictionary<int, bool> CollapsedSection { get; }

        public ExpandableRecordDetailsAdapter(Context context, DetailedRecordViewModel viewModel)
        {
            _context = context;
            _viewModel = viewModel;
            // The rows follow the view model, which reloads its sections after a saved form, a
            // rollback or removed files.
            if (viewModel != null)
                viewModel.PropertyChanged += (sender, args) => NotifyDataSetChanged();
            // Filled once here, from the sections present at construction. A section with no
            // fields at all makes Any false, so it is marked collapsed. A section whose only
            // filled value is one field's hyperlink text is not collapsed.
            CollapsedSection = new Dictionary<int, bool>();
            for (var i = 0; i < Sections.Count; i++)
            {
                CollapsedSection[i] = !Fields(i).Any(field => !string.IsNullOrEmpty(field.Value)
                    || !string.IsNullOrEmpty(field.FileStorageKey) || !string.IsNullOrEmpty(field.HyperlinkText));
            }
        }

        /// <summary>
        /// The cast applies to the possibly null Sections. Null from either the view model or its
        /// property falls through to a new empty list, so GroupCount is then 0 and no group is
        /// asked for.
        /// </summary>
        private IList<RecordSectionViewModel> Sections => (IList<RecordSectionViewModel>)_viewModel?.Sections ?? new List<RecordSectionViewModel>();

        private IList<RecordFieldViewModel> Fields(int groupPosition)
        {
            return (IList<RecordFieldViewModel>)Sections[groupPosition].Fields ?? new List<RecordFieldViewModel>();
        }

        public override int GroupCount => Sections.Count;

        public override int GetChildrenCount(int groupPosition) => Fields(groupPosition).Count;

        /// <summary>
        /// Android needs a Java.Lang.Object here, so the section view model is wrapped rather than
        /// returned itself.
        /// </summary>
        public override Java.Lang.Object GetGroup(int groupPosition)
            => new JavaObjectWrapper<RecordSectionViewModel> { Obj = Sections[groupPosition] };

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
            => new JavaObjectWrapper<RecordFieldViewModel> { Obj = Fields(groupPosition)[childPosition] };

        public override long GetGroupId(int groupPosition) => groupPosition;

        public override long GetChildId(int groupPosition, int childPosition) => childPosition;

        /// <summary>
        /// Ids are plain positions, which change when the sections reload, and child ids repeat
        /// across groups; hence false.
        /// </summary>
        public override bool HasStableIds => false;

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(_context);
            view.Text = Sections[groupPosition].Title;
            return view;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            var field = Fields(groupPosition)[childPosition];
            var templateId = Resource.Layout.RecordFieldRowView;
            // A file key wins over a hyperlink: a field with both gets the image row, and a field
            // with neither gets the plain row.
            if (!string.IsNullOrEmpty(field.FileStorageKey))
            {
                templateId = Resource.Layout.RecordFieldImageRowView;
            }
            else if (!string.IsNullOrEmpty(field.HyperlinkText))
            {
                templateId = Resource.Layout.RecordFieldHypelinkRowView;
            }

            // Each call makes a new item view and convertView is not reused, so every row is bound
            // to the field at its current position.
            return new MvxListItemView(_context, LayoutInflater.From(_context), field, templateId);
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition) => true;
    }
}
