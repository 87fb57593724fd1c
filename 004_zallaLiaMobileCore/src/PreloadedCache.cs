/*
 * Keeps at most one view model per concrete runtime type. Registering another instance of the same
 * type replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;

namespace zallaLia.Mobile.Core
{
    public class PreloadedCache : ICachePreloaded
    {
        private readonly Dictionary<Type, IMvxViewModel> _preLoadedEntities = new Dictionary<Type, IMvxViewModel>();
       
        public void RegisterPreloadedItem(IMvxViewModel instance)
        {
            // The key is the runtime type, not an interface, so lookups must pass the concrete
            // type.
            var key = instance.GetType();
            if (_preLoadedEntities.ContainsKey(key))
                _preLoadedEntities[key] = instance;
            else
                _preLoadedEntities.Add(key, instance);
        }

        public IMvxViewModel TryGetInstance(Type ofType)
        {
            // Returns null when nothing is registered for the type.
            if (_preLoadedEntities.ContainsKey(ofType))
                return _preLoadedEntities[ofType];

            return null;
        }
    }
}
