/*
 * Keeps a tentative selection layer over Items: toggles are recorded in two pending lists rather
 * than applied to the items, so the on-screen state can be previewed and then either thrown away
 * or applied in one step. ToggleSelection and CancelPending change the pending lists and raise
 * SelectionsChanged. ShouldCurrentlyShowAsSelected and GetAllSelectedItems combine each item's
 * real Selected flag with those lists. CommitPending writes the pending changes to the items
 * through SetSelected and then empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cirrious.MvvmCross.ViewModels;
using System.Linq;

namespace zallaLia.Mobile.Core.ViewModels.Filtering
{

    public abstract class CancellableSelectionContainer<TModel> where TModel : ISelectable
    {
        public ObservableCollection<TModel> Items { get; set; }

        protected List<TModel> PendingForSelection { get; set; }

        protected List<TModel> PendingForDeselection { get; set; }

        public event EventHandler SelectionsChanged;

        protected void TriggerSelectionChangedEvent()
        {
            if (SelectionsChanged != null)
            {
                SelectionsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// An item only ever goes into the list that would flip its current state. For example, an
        /// unselected item is added to PendingForSelection on the first toggle and removed on the
        /// second, so two toggles leave no pending change.
        /// </summary>
        public virtual void ToggleSelection(TModel item)
        {
            if (item.Selected)
            {
                if (PendingForDeselection.Contains(item))
                {
                    PendingForDeselection.Remove(item);
                }
                else
                {
                    PendingForDeselection.Add(item);
                }
            }
            else
            {
                if (PendingForSelection.Contains(item))
                {
                    PendingForSelection.Remove(item);
                }
                else
                {
                    PendingForSelection.Add(item);
                }

            }

            TriggerSelectionChangedEvent();
        }

        public virtual void CancelPending()
        {
            PendingForDeselection.Clear();
            PendingForSelection.Clear();

            TriggerSelectionChangedEvent();
        }

        public virtual void CommitPending()
        {
            foreach (TModel item in PendingForSelection)
            {
                item.SetSelected(true);
            }

            foreach (TModel item in PendingForDeselection)
            {
                item.SetSelected(false);
            }

            PendingForSelection.Clear();
            PendingForDeselection.Clear();
        }

        /// <summary>
        /// Displayed state is the real flag flipped by any pending entry. A selected item queued
        /// for deselection shows false, and an unselected item queued for selection shows true.
        /// </summary>
        public virtual bool ShouldCurrentlyShowAsSelected(TModel item)
        {
            if (item.Selected)
            {
                if(PendingForDeselection.Contains(item))
                {
                    return false;
                }
                return true;
            }
            if(PendingForSelection.Contains(item))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The sequence is lazy and filters Items again each time it is enumerated, so it reflects
        /// pending changes made after the property was read.
        /// </summary>
        public IEnumerable<TModel> GetAllSelectedItems
        {
            get
            {
                foreach (TModel item in Items)
                {
                    if(ShouldCurrentlyShowAsSelected(item))
                    {
                        yield return item;
                    }
                }
            }
        }
    }
}
