using System;

namespace zallaLia.Mobile.Core.Data
{
    /// <summary>
    /// Extension form of LazyLoader.Getter, for models that load their own related records.
    /// </summary>
    internal static class LazyLoaderExtensions
    {
        public static TForeignModel Getter<TLocalModel, TForeignModel>(this TLocalModel model, Func<TLocalModel, int?> selector)
            where TLocalModel : class, IRecord, new()
            where TForeignModel : class, IRecord, new()
        {
            return LazyLoader.Getter<TLocalModel, TForeignModel>(model, selector);
        }
    }
}
