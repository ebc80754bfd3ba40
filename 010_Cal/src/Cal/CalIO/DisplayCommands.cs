/*
 * Declares delegates for display IO events, activation requests and context-option updates, and a
 * saturation source contract listing percentages for a given black level, gamut bit and bit depth.
 */
using CalAppPlatform;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;

namespace Cal.CalIO
{
	delegate void DisplayIOEventHandler(object sender, DisplayIOEventArgs e);

	public delegate void DisplayActivationRequestEventHandler(object sender, DisplayActivationRequestEventArgs e);

	public delegate void DisplayCommandOptionsUpdater(IOptions contextOptions);

	public interface IBaseSaturationSource
	{
		string Name { get; }
		bool SupportsLevels { get; }
		SourceSaturationDescription HardwareDescription { get;}
		List<double> GetAvailablePercentages(ushort blackLevel, ushort gamutBit, bool is8Bit);
	}
}
