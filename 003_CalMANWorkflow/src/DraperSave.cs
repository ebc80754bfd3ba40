/*
 * Exports measurement results from a workflow to an Excel file that the user picks.
 * PromptDraper_Export shows a save dialog and then gathers three kinds of data: user field text,
 * two 13-value grayscale luminance arrays from layout category 2, and six eight-value uniformity
 * arrays from layout category 1. It also reads six single luminance values and hands everything to
 * Draper_Export.GetDraperFile, which returns the file bytes. WriteFiles then writes those bytes to
 * the chosen path and tells the user if the write fails. Each reader takes the Y value of a stored
 * measurement, so the workflow must already hold those measurements before export.
 */
using Cal.CalIO;
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Holds only static members, so nothing is kept between exports and each call reads the
    /// workflow afresh.
    /// </summary>
    public class DraperSave
    {
        /// <summary>
        /// If the user cancels the dialog, nothing is read or written. An exception while gathering
        /// data or building the file, such as a missing user field or layout index, is caught below
        /// and logged. In that case no file is produced and no message box is shown.
        /// </summary>
        public static void PromptDraper_Export(Workflow workflow)
        {
            try
            {
                System.Windows.Forms.SaveFileDialog saveDialog = new SaveFileDialog();
                // The filter limits the dialog to .xlsx files, and DefaultExt adds .xlsx when the
                // user types a name without an extension.
                saveDialog.Filter = "Excel (*.xlsx)|*.xlsx";
                saveDialog.DefaultExt = "xlsx";
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    string exportName = Path.GetFileNameWithoutExtension ( saveDialog.FileName );
                    string exportDir = Path.GetDirectoryName ( saveDialog.FileName );

                    // Build out the data needed to generate the export.
                    Dictionary<String, String> workFlowFields = GetWorkflowFields ( workflow );
                    // Category 2 layouts 1 to 13 feed this array and layouts 14 to 26 feed the
                    // next one; layouts 27 to 32 are read one at a time through GetY in the call
                    // below.
                    double[] bsSOmeasures = GetBsSO_Measures ( workflow );
                    double[] rawMeasures = GetRawMeasures ( workflow );

                    // Each angle reads its own layout of category 1, 3 to 8.
                    double[] whiteHorizVals0 = GetContrastWhite ( workflow, 3 );
                    double[] whiteHorizVals90 = GetContrastWhite ( workflow, 4 );
                    double[] whiteHorizVals180 = GetContrastWhite ( workflow, 5 );
                    double[] whiteHorizVals270 = GetContrastWhite ( workflow, 6 );
                    double[] whiteHorizValsTop = GetContrastWhite ( workflow, 7 );
                    double[] whiteHorizValsBottom = GetContrastWhite ( workflow, 8 );

                    // The arguments follow the order GetDraperFile takes: the fields, the two
                    // grayscale arrays, the six uniformity arrays in the order 0, 90, 180, 270,
                    // top, bottom, and then the Y of category 2 layouts 27 through 32 at history
                    // 0.
                    byte[] data = new Cal.CalIO.Draper_Export().GetDraperFile ( workFlowFields, bsSOmeasures, rawMeasures,
                        whiteHorizVals0, whiteHorizVals90, whiteHorizVals180, whiteHorizVals270, whiteHorizValsTop, whiteHorizValsBottom,
                        GetY(workflow, 2, 27, 0), GetY(workflow, 2, 28, 0), GetY(workflow, 2, 29, 0), GetY(workflow, 2, 30, 0), GetY(workflow, 2, 31, 0), GetY(workflow, 2, 32, 0)  );
                    // Now take the file and save it
                    WriteFiles ( saveDialog.FileName, data );
                } // end if
            } // end try
            catch(Exception e)
            {
                // Logs exceptions from data gathering and file generation; write failures never
                // reach here because WriteFiles catches its own.
                AppLogger.WriteExceptionMessage ( e );
            } // end catch
        } // end "PromptDraper_Export"

        /// <summary>
        /// Collects named user field values into a dictionary, with six empty placeholder entries
        /// under the keys Blank1 to Blank6 placed between them. Each placeholder needs its own key
        /// because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private static Dictionary<String, String> GetWorkflowFields(Workflow workflow)
        {
            Dictionary<String, String> fieldsToReturn = new Dictionary<String, String> ();

            // First throws InvalidOperationException when no user field has exactly this key,
            // which aborts the export and is logged by PromptDraper_Export; the same holds for
            // every lookup below.
            IUserFields userField = workflow.UserFieldSource.UserFields.First ( temp => temp.Key == "Fabric Part #" );
            fieldsToReturn.Add ( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric ID");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Type");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Viewing Type");
            fieldsToReturn.Add( userField.Key, userField.Value );

            fieldsToReturn.Add ( "Blank1", "" );
            fieldsToReturn.Add ( "Blank2", "" );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Half Gain Angle");
            fieldsToReturn.Add( userField.Key, userField.Value );

            fieldsToReturn.Add ( "Blank3", "" );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Gloss");
            fieldsToReturn.Add( userField.Key, userField.Value );

            fieldsToReturn.Add ( "Blank4", "" );
            fieldsToReturn.Add ( "Blank5", "" );
            fieldsToReturn.Add ( "Blank6", "" );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Polarization");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Color Temperature");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Transmittance");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Roll Width");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Thickness");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Weight");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First( temp => temp.Key == "Fabric Tensile Strength");
            fieldsToReturn.Add ( userField.Key, userField.Value );


            userField = workflow.UserFieldSource.UserFields.First( temp => temp.Key == "Fabric Peel Strength");
            fieldsToReturn.Add ( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Stretch");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First( temp => temp.Key == "Fabric Shrink");
            fieldsToReturn.Add ( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First( temp => temp.Key == "Fabric Stretch/Recover");
            fieldsToReturn.Add ( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First( temp => temp.Key == "Fabric Foldability" );
            fieldsToReturn.Add(userField.Key, userField.Value);

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Flame Resistance");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Plasticizer");
            fieldsToReturn.Add( userField.Key, userField.Value );

            userField = workflow.UserFieldSource.UserFields.First(temp => temp.Key == "Fabric Coating Thickness");
            fieldsToReturn.Add(userField.Key, userField.Value);

            return fieldsToReturn;
        } // end "GetWorkflowFields"

        /// <summary>
        /// Reads the grayscale Y of category 2 layouts 1 to 13 at history 0, stored in reverse
        /// order.
        /// </summary>
        private static double[] GetBsSO_Measures(Workflow workflow)
        {
            double[] returnVals = new double[13];

            for ( int i = 1; i <= 13; i++ )
            {
                // The index 12-(i-1) reverses the order: layout 1 lands in slot 12 and layout 13
                // in slot 0.
                returnVals[12-(i-1)]= ((CalDataSet)workflow.LayoutCategories[2].Layouts[i].History[0].calContext.Data.GrayScaleData).CurrentSingleMeasure.Y;
            }

            return returnVals;
        }

        private static double[] GetRawMeasures(Workflow workflow)
        {
            double[] returnVals = new double[13];

            for (int i = 14; i <= 26; i++)
            {
                // Subtracting 14 maps layouts 14 to 26 onto slots 0 to 12 in their own order; for
                // example, layout 20 goes to slot 6.
                returnVals[i-14] = ((CalDataSet)workflow.LayoutCategories[2].Layouts[i].History[0].calContext.Data.GrayScaleData).CurrentSingleMeasure.Y;
            }

            return returnVals;
        }

        /// <summary>
        /// Returns eight Y values from the uniformity data of category 1, layout id: row 0 columns
        /// 0 to 3, then row 1 columns 0 to 3. Each cell's collection is read at index 1, while
        /// GetContrastBlack reads index 0 of the same cells. First throws if any of these grid
        /// cells is missing.
        /// </summary>
        private static double[] GetContrastWhite(Workflow workflow, int id)
        {
            UniformityDataSet unifData = workflow.LayoutCategories[1].Layouts[id].History[0].calContext.Data.UniformityData;

            return new double[] 
            { 
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 0))[1].Y,               
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 1))[1].Y,
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 2))[1].Y,
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 3))[1].Y,             
                
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 0))[1].Y,               
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 1))[1].Y,
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 2))[1].Y,
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 3))[1].Y,

            };
        }

        /// <summary>
        /// Reads the same eight cells in the same order as GetContrastWhite but takes the
        /// measurement at index 0 of each collection.
        /// </summary>
        private static double[] GetContrastBlack(Workflow workflow, int id)
        {
            UniformityDataSet unifData = workflow.LayoutCategories[1].Layouts[id].History[0].calContext.Data.UniformityData;

            return new double[]
            {
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 0))[0].Y,               
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 1))[0].Y,
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 2))[0].Y,
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 0 && coll.Col == 3))[0].Y,             
                
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 0))[0].Y,               
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 1))[0].Y,
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 2))[0].Y,
                ((MeasureCollection)unifData.UniformityCollections.First(coll => coll.Row == 1 && coll.Col == 3))[0].Y,

            };
        }

        /// <summary>
        /// Reads one grayscale Y from the given category, layout and history entry. An out-of-range
        /// index throws, and so does a non-null GrayScaleData that is not a CalDataSet.
        /// </summary>
        private static double GetY(Workflow workflow, int category, int layout, int history)
        {
            CalDataSet data = ((CalDataSet)workflow.LayoutCategories[category].Layouts[layout].History[history].calContext.Data.GrayScaleData);

            return data.CurrentSingleMeasure.Y;
        }

        /// <summary>
        /// Writes the bytes, replacing any existing file, and returns true on success. On any
        /// exception it formats the path into the localized EXPORT_SAVE_ERROR text, shows it to the
        /// user and returns false instead of rethrowing.
        /// </summary>
        private static bool WriteFiles(string filePath, byte[] data)
        {
            try
            {
                System.IO.File.WriteAllBytes(filePath, data);
                return true;
            } catch
            {
                // In this instance, write a new error message.
                var message = String.Format ( Localizer.LOC ( "EXPORT_SAVE_ERROR" ), filePath );
                UI_IUserInteraction.ShowUserMessage ( message, Localizer.LOC("ERROR"), MessageBoxIcon.Asterisk );
                return false;
            } // end catch
        } // end "WriteFiles"
    } // end class "DraperSave"
} // end namespace "CalMAN_Workflow"
