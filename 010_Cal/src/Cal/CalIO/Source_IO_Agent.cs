/*
 * Sends pattern commands to a single pattern source and blocks until the command signals that it
 * has finished. GoDark builds a dim grey RGB pattern from the context's bit-depth and level
 * options and sends it the same way.
 */
using System;
using System.Linq;
using System.Threading;

using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// This class handles the outgoing source commands
	/// </summary>
	public class Source_IO_Agent
	{
		static public void DoSourceIO(PatternSourceCommand command, CalContext[] contexts)
		{
			// Only one context is accepted; more than one throws. An empty array fails at
			// contexts[0].
			if (contexts.Length > 1)
				throw new ArgumentOutOfRangeException("contexts", "Cannot Process a MultiContextCommand with different sources, Command " + command.GetType()?.ToString());

			using (AutoResetEvent autoReset = new AutoResetEvent(false))
			{
				command.ExecuteSourceCommand(
					contexts[0].Source,
					contexts[0].Display.Pattern3DLUT,
					contexts.Select(CalContext => CalContext.Data).ToArray(),
					contexts[0].Options,
					contexts[0].UserPrompt,
					autoReset
				);
				// WaitOne has no timeout; the call returns only after the command sets autoReset.
				autoReset.WaitOne();
			}
		}

		#region Sweep Commands

		public static void GoDark(CalContext context)
		{
			// Converts the percent level to a code value for the context's bit depth and
			// video-level setting; using it on all three channels gives a neutral grey.
			var value = Utility.GetBitFromPercent(10.0, context.Options.Is8Bit, context.Options.IsVideoLevels);
			PatternSourceSpecialtyRGBCommand command =
			new PatternSourceSpecialtyRGBCommand(new RGB_SourcePattern
			{
				RedLevel = value,
				GreenLevel = value,
				BlueLevel = value,
				Is8Bit = context.Options.Is8Bit,
				CommandWindowSize = 100
			}, PatternShowTypes.DisplayExceptLocal);
			CalContext[] contextSet = { context };
			DoSourceIO(command, contextSet);
		}

		#endregion Sweep Commands
	}
}
