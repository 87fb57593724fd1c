/*
 * Exposes a function returning the observable record collection, which callers invoke when they
 * need it.
 */
using System;
using System.Collections.ObjectModel;

namespace zallaLia.Mobile.Core.ViewModels
{
    public interface IRecordListSupplier
    {
        Func<ObservableCollection<DetailedRecordViewModel>> GetRecordCollection { get; }
    }
}
