using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
	/// <summary>
	/// Root all flag features derive from, implements basic type IFlag
	/// </summary>
	public class BaseFlag : IFlag
	{
		/// <summary>
		/// Name of this feature in the environments appsettings file
		/// </summary>
		public string Name { get; protected set; }

		/// <summary>
		/// The configuration provider that will determine if a feature flag is on or off
		/// </summary>
		protected FeatureConfigurationProvider _configurationProvider;
		/// <summary>
		/// An Action executed by the flag after one of its actions has run.
		/// It has the name of the flag a success or failure status,
		/// a time for the execution of the flag and exception information if said exception occured.
		/// This is useful for performance/latency and error tracking.
		/// </summary>
		protected readonly Action<FlagExecutionContext> _onExecution;

		/// <summary>
		/// Invoked via every children base constructor
		/// </summary>
		public BaseFlag()
		{
		}

		/// <summary>
		/// Constructor given delegate for tracking statistics regarding
		/// feature latency and potential exceptions.
		/// Invoked via every children base constructor
		/// </summary>
		/// <param name="onExecution"></param>
		public BaseFlag(Action<FlagExecutionContext> onExecution)
		{
			// A null callback turns off all execution tracking in the derived flags.
			_onExecution = onExecution;
		}
	}
}
