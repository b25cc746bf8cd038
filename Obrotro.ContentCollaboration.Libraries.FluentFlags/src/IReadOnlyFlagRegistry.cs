/*
 * Enumerable set of key-flag pairs, with a lookup that returns the flag as the requested IFlag
 * type.
 */
using System.Collections.Generic;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    public interface IReadOnlyFlagRegistry<TKey>: IEnumerable<KeyValuePair<TKey, IFlag>>
    {
        TFlag Get<TFlag>(TKey key) where TFlag : IFlag;
    }
}
