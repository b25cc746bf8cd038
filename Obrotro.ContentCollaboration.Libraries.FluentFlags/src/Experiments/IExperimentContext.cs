/*
 * Key-value store passed as the third argument to experiment match functions.
 */
using System.Collections.Generic;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments
{
    public interface IExperimentContext
    {
        IReadOnlyDictionary<string, object> Contexts { get; }

        void Add(string key, object value);

        bool TryAdd(string key, object value);
    }
}
