/*
 * Thread-safe store of flags keyed by string, backed by a ConcurrentDictionary, offering typed
 * lookup, add-if-absent, get-or-add and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    public class FlagRegistry : IConcurrentFlagRegistry<string>, IReadOnlyFlagRegistry<string>, IEnumerable<KeyValuePair<string, IFlag>>, IEnumerable
    {
        private readonly ConcurrentDictionary<string, IFlag> _registry = new ConcurrentDictionary<string, IFlag>();
        public FlagRegistry()
        {
        }
        public TFlag Get<TFlag>(string key) where TFlag : IFlag
        {
            // A missing key throws KeyNotFoundException; a stored flag that is not a TFlag throws
            // InvalidCastException.
            return (TFlag)_registry[key];
        }
        public bool TryAdd<TFlag>(TFlag flag) where TFlag : IFlag
        {
            // Keys by the flag's own Name; a duplicate returns false and keeps the existing entry.
            return _registry.TryAdd(flag.Name, flag);
        }

        public bool TryAdd<TFlag>(string key, TFlag flag) where TFlag : IFlag
        {
            return _registry.TryAdd(key, flag);
        }

        public TFlag GetOrAdd<TFlag>(string key, Func<TFlag> flagDefinition) where TFlag : IFlag
        {
            // Under contention the factory may run more than once, but only one result is stored
            // and returned to every caller.
            return (TFlag)_registry.GetOrAdd(key, _ => flagDefinition());
        }

        public IEnumerator<KeyValuePair<string, IFlag>> GetEnumerator()
        {
            return _registry.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

}
