/*
 * Bindable model for one side-bar menu entry, in which every setter raises a property-change
 * notification. A static lookup maps a view model type to its side-bar section. Setting
 * ProjectSideBarSections also sets Id to the section's numeric value, which keeps the two in step.
 * Setting Id directly leaves the section unchanged.
 */
using System;
using Cirrious.MvvmCross.ViewModels;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class MenuSelectorViewModel : MvxViewModel
    {
        private long _id;
        private ProjectSideBarSections _projectSideBarSections;
        private string _title = string.Empty;
        private string _iconUrl;
        private bool _selected = false;

        public MenuSelectorViewModel()
        {
        }

        public long Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(()=>Id);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(()=>Title);
            }
        }

        public string IconUrl
        {
            // A non-empty stored value is returned in lower case with a "res:" prefix, so "Plans"
            // becomes "res:plans". A null or empty value returns null. The setter stores the raw
            // value, and listeners are notified of the raw assignment, not of the transformed
            // result.
            get {
                if (!string.IsNullOrEmpty(_iconUrl))
                    return "res:" + _iconUrl.ToLower();
                else
                    return null;
            }
            set
            {
                _iconUrl = value;
                RaisePropertyChanged(()=>IconUrl);
            }
        }

        public ProjectSideBarSections ProjectSideBarSections
        {
            get { return _projectSideBarSections; }
            set
            {
                _projectSideBarSections = value;
                // The cast converts the enum to int, and the result widens to long. Id is set and
                // notified before the section's own notification, so handlers of the section
                // change already see the new Id.
                Id = (int)_projectSideBarSections;
                this.RaisePropertyChanged(()=>this.ProjectSideBarSections);
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged(()=>Selected);
            }
        }

        /// <summary>
        /// The match uses exact type equality, so subclasses of the listed view models fall through
        /// to Unknown, and so does a null type.
        /// </summary>
        public static ProjectSideBarSections GetSectionForViewModelType(Type type)
        {
            if (type == typeof (DashboardViewModel))
            {
                return ProjectSideBarSections.Dashboards;
            }
            if (type == typeof (RecordListViewModel))
            {
                return ProjectSideBarSections.Records;
            }
            if (type == typeof(ProgressSchedules.ProgressScheduleListViewModel))
            {
                return ProjectSideBarSections.ProgressSchedules;
            }
            if (type == typeof(Plans.PlanGroupViewModel))
            {
                return ProjectSideBarSections.Plans;
            }
            if (type == typeof(Calendars.CalendarViewModel))
            {
                return ProjectSideBarSections.Calendars;
            }
            if (type == typeof(ProjectResyncViewModel))
            {
                return ProjectSideBarSections.ProjectResync;
            }
            if (type == typeof(Plans.QrScanViewModel))
            {
                return ProjectSideBarSections.QrCode;
            }
            return ProjectSideBarSections.Unknown;
        }
    }
}
