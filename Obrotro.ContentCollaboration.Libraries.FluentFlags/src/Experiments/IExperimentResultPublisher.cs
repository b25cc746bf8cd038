/*
 * Receives experiment results asynchronously; every experiment builder requires one before Build.
 */
using System.Threading.Tasks;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments
{
    public interface IExperimentResultPublisher
    {
        Task PublishAsync<TResult, TClean>(ExperimentResult<TResult, TClean> result);
    }
}
