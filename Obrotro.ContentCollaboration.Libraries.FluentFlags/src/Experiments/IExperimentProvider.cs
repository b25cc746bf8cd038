/*
 * Turns a configured experiment builder into the single delegate a flag invokes. There is one
 * overload per builder shape, three synchronous and three asynchronous. Each takes the builder, an
 * ExperimentConfig over the same delegate type, and an optional RequestContext that defaults to
 * null, and returns a delegate of that type. Which branch the returned delegate runs is left to
 * the implementation.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder;
using System;
using System.Threading.Tasks;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments
{
    public interface IExperimentProvider
    {
        Action GetExperimentAction(FeatureExperimentBuilder control, ExperimentConfig<Action> experimentConfig, RequestContext requestContext = null);

        Func<TResult> GetExperimentAction<TResult>(FeatureExperimentBuilder<TResult> control, ExperimentConfig<Func<TResult>> experimentConfig, RequestContext requestContext = null);
        Func<TRequest, TResult> GetExperimentAction<TRequest, TResult>(FeatureExperimentBuilder<TRequest, TResult> control, ExperimentConfig<Func<TRequest, TResult>> experimentConfig, RequestContext requestContext = null);

        Func<Task> GetExperimentActionAsync(AsyncFeatureExperimentBuilder builder, ExperimentConfig<Func<Task>> config, RequestContext requestContext = null);
        Func<Task<TResult>> GetExperimentActionAsync<TResult>(AsyncFeatureExperimentBuilder<TResult> builder, ExperimentConfig<Func<Task<TResult>>> config, RequestContext requestContext = null);
        Func<TRequest, Task<TResult>> GetExperimentActionAsync<TRequest, TResult>(AsyncFeatureExperimentBuilder<TRequest, TResult> builder, ExperimentConfig<Func<TRequest, Task<TResult>>> config, RequestContext requestContext = null);
    }
}
