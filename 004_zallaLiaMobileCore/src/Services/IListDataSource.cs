/*
 * Feeds a sectioned list with view models by position, in blocks of BlockSize, and raises
 * GetBlockFired. The out modifier lets a source of a derived view model stand in for a source of
 * its base type.
 */
using System;

namespace zallaLia.Mobile.Core.Services
{
    public interface IListDataSource<out TViewModel>
    {
        int GetSectionCount();
        int GetNumberOfItemsInSection(int sectionId);
        int GetCount();
        int BlockSize { get; set; }

        TViewModel GetModelAtPosition(int position);
        void Refresh();
        string GetSectionHeader(int sectionId);
        event EventHandler<BlockEventArgs> GetBlockFired;
    }
}
