namespace CalAppPlatform
{
	/// <summary>
	/// Defines the supported luma units internal to the meter.	
	/// </summary>
	public enum MeterInternalLumaUnits
	{
		/// <summary>
		/// Meter is putting out Nits values internally.
		/// </summary>
		nits,
		/// <summary>
		/// Meter is putting out foot lamberts values internally.
		/// </summary>
		fl,
		/// <summary>
		/// Meter is putting out lux values internally.
		/// </summary>
		lux,
		/// <summary>
		/// Meter is putting out foot candles values internally.
		/// </summary>
		fc
	}
}
