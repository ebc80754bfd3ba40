using Valmenex.LorneBex;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Valmenex.LorneBex
{
    /// <summary>
    /// Define a control in the XML file and define its set precision boundaries for automation
    /// </summary>
	public class AutomatiableControlDescription : IAutomatiableControlDescription
    {

		/// <summary>
		/// Defaults give a 0 to 100 range with step 0.3 and native step 0.1; Default starts as NaN
		/// so a missing attribute can be told apart from a real value.
		/// </summary>
		public AutomatiableControlDescription() : base()
		{
			Min = 0;
			// NaN marks "not set"; compare with double.IsNaN, since NaN == NaN is false.
			Default = Double.NaN;
			Max = 100;
			StepSize = 0.3;
			StepNative = 0.1;
            // A scalar of 1 leaves values unchanged between signal space and native format.
            LinearScalar = 1;
		}

		/// <summary>
		/// This function accepts an AutomatiableControl and uses the values of it to define this instance.
		/// </summary>
		public AutomatiableControlDescription(IAutomatiableControlDescription source) : base()
		{
            // Copies every automation bound from the source; derived classes add their own fields
            // after this runs.
            Min = source.Min;
			Default = source.Default;
			Max = source.Max;
			StepSize = source.StepSize;
			StepNative = source.StepNative;
            LinearScalar = source.LinearScalar;
		}


		/// <summary>
		/// IAutomatiableControl.Min : For Automation, this is the lowest stimulus the control can set.
		/// </summary>
		[XmlAttribute]
		public virtual double Min { get; set; }

		/// <summary>
		/// IAutomatiableControl.Default : For Automation, this is the default maximum value used to compute the signal range.
		/// </summary>
		[XmlAttribute]
		public double Default { get; set; }

		/// <summary>
		/// IAutomatiableControl.Max : For Automation, this is the highest stimulus the control can set.
		/// </summary>
		[XmlAttribute]
		public double Max { get; set; }

		/// <summary>
		/// IAutomatiableControl.StepSize : The precision to step between device IOs.  It is NOT the smallest
		/// available precision.  It is merely required to increment the control by this value to guarentee that
		/// the MEASURED output level has increased by a minimal known value to measure a density increase.
		/// </summary>
		[XmlAttribute]
		public double StepSize { get; set; }

		/// <summary>
		/// IAutomatiableControl.StepNative : The smallest precision of the Control by design.  Step is derived from
		/// this value to factor in the behavoir of the device.
		/// </summary>
		[XmlAttribute]
		public double StepNative { get; set; }

		/// <summary>
		/// IAutomatiableControl.Conversion : Define a linear scalar to apply to the control imput/output (native device format)
		/// by this precision in the Signal Space (0-None).  All interpolations will operate in the Signal Space, and LUT operations
		/// will conver to/from the native device format.
		/// </summary>
        [XmlAttribute]
        public double LinearScalar { get; set; }
	}


    /// <summary>
    /// A LUT point with automation bounds plus the bit it belongs to.
    /// </summary>
    public class LUT_Point_XML : AutomatiableControlDescription, ILUT_PointInfo
    {



        public LUT_Point_XML() : base()
        {
            // -1 marks a point with no bit assigned, used when the point is created by the
            // serializer.
            Bit = -1;
        }

        public LUT_Point_XML(int bit, IAutomatiableControlDescription source)
            : base(source)
        {
		  // Set after the base copy, so the copied bounds never change the bit.
		  Bit = bit;
		}

		/// <summary>
		/// The bit of the LUT point.
		/// </summary>
        [XmlAttribute]
        public int Bit { get; set; }


    }
}
