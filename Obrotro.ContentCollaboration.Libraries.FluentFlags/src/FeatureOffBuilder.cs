using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
	/// <summary>
	/// Synchronous counterpart of AsyncFeatureOffBuilder: both actions are refused when null.
	/// </summary>
	public class FeatureOffBuilder
	{
		/// <summary>
		/// Inner feature builder value
		/// </summary>
		public FeatureBuilder FeatureBuilder { get; private set; }
		/// <summary>
		/// Action for action when flag is turned off
		/// </summary>
		public Action OffAction { get; private set; }
		
		public FeatureOffBuilder(FeatureBuilder builder, Action offAction)
		{
			FeatureBuilder = builder;
			// Fails right away if the off action is null, rather than when the flag is executed.
			OffAction = offAction ?? throw new ArgumentNullException(nameof(offAction));
		}

		/// <summary>
		/// Build On/Off flag
		/// </summary>
		/// <param name="onAction"></param>
		/// <returns></returns>
		public FeatureFlag On(Action onAction)
		{
			if (onAction == null)
				throw new ArgumentNullException(nameof(onAction));
			
			return new FeatureFlag(this, onAction);
		}
	}
}
