/*
 * Computes the delta E between a measured and a target colour with a chosen formula and reports
 * whether it meets the tolerance.
 */
using CalAppPlatform;
namespace Cal.CalIO
{
	public static class ErrorControl
	{
		#region Public Functions

		/// <summary>
		/// Returns true when measuredDe is at most targetDeltaE; measuredDe is set in both cases.
		/// </summary>
		static public bool Evaluate(IXnYnZn measuredPoint,
					  IXnYnZn targetPoint,
					  IXnYnZn whitePoint,
					  double targetDeltaE,
					  DeltaEFormulas formula,
					  double maxY,
					  out double measuredDe)
		{
			#region doit

			var de = new DeltaEs(measuredPoint, targetPoint, whitePoint, maxY);

			measuredDe = DeltaEs.GetDE(de, formula);

			if (measuredDe <= targetDeltaE)
			{
				return true;
			}
			else
			{
				return false;
			}

			#endregion doit
		}

		#endregion Public Functions
	}
}
