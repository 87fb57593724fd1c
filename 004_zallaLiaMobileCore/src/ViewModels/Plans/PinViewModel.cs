/*
 * Holds the data shapes for plan pins, newly placed pins and hotspot outlines. Three of them carry
 * XLocation and YLocation through ICoordinateStore. PinViewModel also carries display settings and
 * a command that opens the pin's record. PlanHotspotViewModel groups its path points under one
 * hotspot and plan.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data.Records;
using System.Windows.Input;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{
    public class PinViewModel : ViewModel, ICoordinateStore
    {
        public int PinID { get; set; }
        public int RecordID { get; set; }

        /// <summary>
        /// Builds a new command on every read; RecordID is read when the command runs, not when it
        /// is built, and is passed as its decimal string under ViewModelLocator.ObjectID.
        /// </summary>
        public ICommand ListItemTappedCommand => new MvxCommand(() =>
                                                                    ShowViewModel<DetailedRecordViewModel>(new Dictionary<string, string>
                                                                    {
                                                                        { ViewModelLocator.ObjectID, Convert.ToString(RecordID) }
                                                                    }));
        public double XLocation { get; set; }
        public double YLocation { get; set; }

        /// <summary>
        /// ClusterData skips pins whose Visible is false, so such pins appear on no level.
        /// </summary>
        public bool Visible { get; set; }

        public RecordColor DisplayColour { get; set; }

        public RecordIcon DisplayIcon { get; set; }

        public bool CanDuplicate { get; set; }

        public PinViewModel()
        {
        }
    }
    public class NewPin : ICoordinateStore
    {
        public int WorkflowID { get; set; }
        public int RecordID { get; set; }
        public int RecordDefinitionID { get; set; }
        public double XLocation { get; set; }
        public double YLocation { get; set; }
        public int Hotspot { get; set; }
        public int PlanID { get; set; }
    }
    /// <summary>
    /// One point of a hotspot outline, tied to its hotspot through PlanHotspotID.
    /// </summary>
    public class PlanHotspotPathPointViewModel : ICoordinateStore
    {
        public int ID { get; set; }
        public int PlanHotspotID { get; set; }
        public double XLocation { get; set; }
        public double YLocation { get; set; }
        public int SortOrder { get; set; }
    }
    public class PlanHotspotViewModel
    {
        public int ID { get; set; }
        public int PlanID { get; set; }
        public List<PlanHotspotPathPointViewModel> Points { get; set; }
    }
}
