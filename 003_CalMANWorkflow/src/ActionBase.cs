/*
 * Static helpers that the action agents share to turn text arguments into concrete values.
 * GetPosition maps a percent, a measurement label, or a gamut colour name or index to a pattern
 * index in the current run type's data set. It returns -1 when nothing matches.
 * TryResolveToDouble, DoubleFromDataField and TryGetDataFieldValueAsString form a chain: a literal
 * number is tried first, then a "ProviderType.PropertyName" reference is looked up through a data
 * provider and its string value is parsed.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class ActionBase
    {
        /// <summary>
        /// Any exception, including one from the data set lookup, is swallowed and yields -1, so
        /// callers treat a failure like an unknown position.
        /// </summary>
        public static int GetPosition(string PositionName, CalAppContext appContext, CalContext IO_Context)
        {
            int tmpPatternIndex = -1;
            double intPosition = 0;
            MeasureDataPoint thePoint = null;
            try
            {
                CalDataSet theData = Cal.CalIO.CalData.GetDataSets(IO_Context.Data, appContext.DataTypeOnlyRunType);
                if (theData != null)
                {
                    if (double.TryParse(PositionName, out intPosition))
                    {
                        // The request and each point's stimulus go through the same bit-level
                        // conversion, so "50" matches a point whose StimulusPercent is 0.5. The
                        // match is on the quantised level rather than on exact doubles, and when
                        // several points share a level the first in Measurements wins.
                        int intPositionAs8Bit = Utility.GetBitFromPercent(intPosition, IO_Context.Options.Is8Bit, IO_Context.Options.IsVideoLevels);
                        thePoint = theData.Measurements.FirstOrDefault(point => Utility.GetBitFromPercent(point.StimulusPercent * 100, IO_Context.Options.Is8Bit, IO_Context.Options.IsVideoLevels) == intPositionAs8Bit);
                    }
                    else
                    {
                        thePoint = theData.Measurements.FirstOrDefault(point => point.Label == PositionName);
                    }

                    // Gamut data sets fall back to a GamutColor name, then to a numeric string
                    // cast to GamutColor, so a number that matched no percent is retried as a
                    // colour index.
                    if(theData is GamutDataSet && thePoint == null)
                    {
                        GamutDataSet color = theData as GamutDataSet;
                        GamutColor stimulus;
                        int index;
                        if (AppUtility.EnumTryParse(PositionName, out stimulus))
                            thePoint = color.GetSingleMeasure(stimulus);
                        else if (int.TryParse(PositionName, out index))
                            thePoint = color.GetSingleMeasure((GamutColor)index);
                    }

                    if (thePoint != null)
                    {
                        tmpPatternIndex = thePoint.PatternIndex;
                    }
                }
            }
            catch
            {
            }

            return tmpPatternIndex;
        }

        /// <summary>
        /// Example: "0.8" resolves to 0.8 directly. A non-numeric string is treated as a data field
        /// reference, and false comes back when that lookup or its parse fails.
        /// </summary>
        public static bool TryResolveToDouble(IDataProviderPropSource dataFieldSource, string inputString, out double result)
        {
            if (!double.TryParse(inputString, out result))
            {
                if (!DoubleFromDataField(dataFieldSource, inputString, out result))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool DoubleFromDataField(IDataProviderPropSource dataFieldSource, string inputString, out double result)
        {
            result = 0.0;
            string resultString;

            // If the lookup fails, short-circuiting leaves result at 0.0.
            return TryGetDataFieldValueAsString(dataFieldSource, inputString, out resultString) && double.TryParse(resultString, out result);
        }

        public static bool TryGetDataFieldValueAsString(IDataProviderPropSource dataFieldSource, string inputString, out string result)
        {
            // result starts as the input, so callers that ignore the return value still get the
            // literal text on every failure path.
            result = inputString;
            if (String.IsNullOrWhiteSpace(inputString))
            {
                return false;
            }

            string[] dataFieldParts = inputString.Split('.');

            // Exactly one dot is required: "A.B" qualifies, while "A.B.C" or "AB" return false
            // with the input unchanged.
            if (dataFieldParts.Length != 2)
            {
                return false;
            }

            DataProviderTypes providerType;
            if (AppUtility.EnumTryParse<DataProviderTypes>(dataFieldParts[0], out providerType))
            {
                // A new provider wrapper is built for each lookup and disposed on exit. Its
                // provider type is set before MyDataSource is read.
                using (DataProviderProperty infoProvider = new DataProviderProperty(dataFieldSource))
                {
                    infoProvider.SelectedProviderType = providerType;
                    if (infoProvider.MyDataSource.PropertyNames.Any(pair => pair.Key == dataFieldParts[1]))
                    {
                        KeyValuePair<string, string> tmpPair;
                        try
                        {
                            tmpPair = infoProvider.MyDataSource.PropertyNames.First(pair => pair.Key == dataFieldParts[1]);
                        }
                        catch
                        {
                            return false;
                        }
                        infoProvider.MyDataSource.CurrentPropertyName = tmpPair;
                        result = infoProvider.MyDataSource.PropertyValue.ValueAsString;
                        return true;
                    }
                }
            }

            result = inputString;
            return false;
        }
    }
}
