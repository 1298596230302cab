/*
 * Keeps one lazily created object per requested class type in a single shared instance, so every
 * caller asking for the same type gets the same object.
 */
using System;
using System.Collections.Generic;

using AppCore;

namespace Audio
{
    public class ServiceLocator
    {
        private static ServiceLocator _instance;

        private Dictionary<Type, object> _stateHolder = new Dictionary<Type, object>();
 
        public static ServiceLocator Instance()
        {
            return _instance ?? (_instance = new ServiceLocator());
        }

        public TType Get<TType>() where TType : class, new()
        {
            object existing;
            // A type not yet stored is built with its parameterless constructor and kept, so later
            // calls for that type return the same object.
            if (!_stateHolder.TryGetValue(typeof(TType), out existing))
            {
                var created = new TType();
                _stateHolder.Add(typeof(TType), created);
                return created;
            }
            // Entries are keyed by their own type, so this cast is expected to succeed; the
            // assertion checks that.
            var result = existing as TType;
            GameLog.Assert(result != null);
            return result;
        }
    }

    public class ServiceMarker
    {
    }
}
