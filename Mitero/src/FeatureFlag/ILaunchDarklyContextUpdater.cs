using ShareFile.Api.Client.Models;
using System;
using System.Threading.Tasks;

namespace Mitero.FeatureFlag
{
    /// <summary>
    /// Moves the flag context over to a new signed-in user, so flags are evaluated for that user.
    /// </summary>
    public interface ILaunchDarklyContextUpdater
    {
        /// <summary>
        /// Updates the current ld context with the new user context
        /// </summary>
        /// <param name="user"></param>
        /// <param name="timeout">optional timeout</param>
        /// <returns></returns>
        Task UpdateContextAsync(User user, TimeSpan? timeout = null);

        /// <summary>
        /// Updates the current ld context with the new user context synchronously
        /// </summary>
        /// <param name="user"></param>
        /// <param name="timeout">optional timeout</param>
        void UpdateContext(User user, TimeSpan? timeout = null);
    }
}
