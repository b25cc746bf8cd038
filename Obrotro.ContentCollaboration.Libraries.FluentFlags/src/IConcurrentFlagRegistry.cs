/*
 * Writable flag registry that adds a flag on its own or under an explicit key, reporting success
 * as a bool, or gets or creates a flag from a factory.
 */
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    public interface IConcurrentFlagRegistry<TKey> : IReadOnlyFlagRegistry<TKey>
    {
        bool TryAdd<TFlag>(TFlag flag) where TFlag : IFlag;

        bool TryAdd<TFlag>(TKey key, TFlag flag) where TFlag : IFlag;

        TFlag GetOrAdd<TFlag>(string key, Func<TFlag> flagDefinition) where TFlag : IFlag;
    }
}
