/*
 * Extension helpers over sequences, observable collections and dictionaries. It also has shortcuts
 * that convert record file lists between database rows and view models in either direction by
 * passing them to FileViewModelConverter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Helpers
{
    public static class CollectionHelpers
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Unlike LINQ operators, this runs at once: the action is applied to every item during
            // the call, and a lazy source is enumerated a single time.
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// Adds one by one, so each item raises its own change notification.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Returns null instead of throwing when the key is missing.
        /// </summary>
        public static TValue GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            where TValue : class
        {
            // The class constraint lets null stand for a missing key. A key stored with a null
            // value also returns null, so callers cannot tell the two cases apart.
            return dictionary.TryGetValue(key, out var value) ? value : null;
        }

        public static IEnumerable<RecordFileViewModel> FromDbModels(this IEnumerable<RecordFile> files)
        {
            // The file conversions belong to FileViewModelConverter; these only make them callable
            // on the sequence itself.
            return FileViewModelConverter.FromDbModels(files);
        }

        public static IEnumerable<RecordFile> FromViewModels(this IEnumerable<RecordFileViewModel> viewModels)
        {
            return FileViewModelConverter.FromViewModels(viewModels);
        }
    }
}
