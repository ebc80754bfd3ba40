/*
 * Delta-E cross-check window fixed to the ECIDS_Check run type. It grades the current data set
 * against fixed limits. Every data change reruns CheckAllErrors, which collects the patches
 * failing the colour-error, luminance and pair-distance limits, then sets AllSet and Passed. An
 * empty list is shown as a single "none" entry. The data-change handler is removed on dispose.
 */
using System;
using System.Collections.Generic;
using CalBinding;
using Cal.CalDB;
using Cal.CalIO;
using System.Windows;
using System.Collections.ObjectModel;

namespace CalMAN_Workflow
{
    public class ECIDS_CheckWindow : DeltaE_CrossCheckWindow
    {
        private bool _AllSet;
        private bool _Passed;

        ReadOnlyCollection<string> _DeRange = new ReadOnlyCollection<string>(new string[] { });
        ReadOnlyCollection<string> _LuminanceRange = new ReadOnlyCollection<string>(new string[] { });
        ReadOnlyCollection<string> _CrossCheck = new ReadOnlyCollection<string>(new string[] { });

        public ECIDS_CheckWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext, parent, restoreData, ChildWindowTypes.ECIDS_Check)
        {
            // The run type is fixed and its property removed from _Properties, so it is not
            // offered among the window's properties.
            this.RunTypeProp.CurrentRunType = RunType.ECIDS_Check;
            this._Properties.Remove(RunTypeProp);


            CurrentDataset.DataChanged += CurrentDataset_DataChanged;
            // Run once now so the lists reflect data already present before the handler was
            // attached.
            CheckAllErrors();
        }

        private void CurrentDataset_DataChanged(object sender, EventArgs e)
        {
            CheckAllErrors();
        }

        private void CheckAllErrors()
        {
            List<string> DeRange = new List<string>();
            List<string> LuminanceRange = new List<string>();
            List<string> CrossCheck = new List<string>();

            bool allSet = true;
            for (int i=0; i< this.CurrentDataset.Measurements.Count; i++)
            {
                MeasureDataPoint dp = CurrentDataset.Measurements[i];

                if (dp.IsSet)
                {
                    // Check dE error
                    if(dp.dE76_Lab_LuminanceCompensated > 8)
                    {
                        // Example: a patch Red at 9.34 is reported as "Red - dC 9.3".
                        DeRange.Add(dp.Label + " - dC " + dp.dE76_Lab_LuminanceCompensated.ToString("0.0"));
                    }

                    // Black is judged by absolute luminance above 0.52 cd/m²; every other patch is
                    // judged by relative error against its target.
                    if(string.Equals(dp.Label,"black",StringComparison.InvariantCultureIgnoreCase))
                    {
                        if(dp.Y > .52)
                        {
                            LuminanceRange.Add(dp.Label + " - " + dp.Y + " cd/m²");
                        }
                    }
                    else
                    {
                        // Example: target 0.5 and measured 0.62 give 0.24, reported as 24.0%. A
                        // zero target gives Infinity (flagged), or NaN (not flagged) when Yn is
                        // also zero.
                        double per = Math.Abs(dp.Target_Yn - dp.Yn) / dp.Target_Yn;
                        if (per > .2)
                        {
                            LuminanceRange.Add(dp.Label + " - " + per.ToString("P1"));
                        }
                    }

                    // Compares this patch against earlier patches only. The diagonal is
                    // never visited. Only the first pair that is too close is reported for each
                    // patch, because of the break.
                    for (int row = 0; row < i; row++)
                    {
                        // [row, i] with row < i holds the pair of patch row and patch i; pairs
                        // whose second point has not been measured are skipped.
                        if (ComparisionArray[row, i].Point2.IsSet)
                        {
                            // Pairs with a target distance above 20 must measure at least 10
                            // apart; otherwise the minimum is 0, which a dE76 distance can never
                            // fall below.
                            double deMin = deMinTarget(row, i);
                            if (ComparisionArray[row, i].dE.dE76_Lab < deMin)
                            {
                                CrossCheck.Add(ComparisionArray[row, i].Point1.Label + " - " + ComparisionArray[row, i].Point2.Label + " dE " + ComparisionArray[row, i].dE.dE76_Lab);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    allSet = false;
                }

            }

            AllSet = allSet;
            // Computed before the "none" placeholders are added, because after that no list count
            // would be zero.
            Passed = (allSet && DeRange.Count == 0 && LuminanceRange.Count == 0 && CrossCheck.Count == 0);

            if(DeRange.Count == 0)
            {
                DeRange.Add("none");
            }
            if (LuminanceRange.Count == 0)
            {
                LuminanceRange.Add("none");
            }
            if (CrossCheck.Count == 0)
            {
                CrossCheck.Add("none");
            }

            // New collections are made each run, so the reference always differs and each setter
            // always raises its notice.
            this.DeRangeList = new ReadOnlyCollection<string>(DeRange);
            this.LuminanceRangeList = new ReadOnlyCollection<string>(LuminanceRange);
            this.CrossCheckList = new ReadOnlyCollection<string>(CrossCheck);
        }

        /// <summary>
        /// Example: a target of 25 gives 10, while a target of exactly 20 gives 0, because the test
        /// is strictly greater.
        /// </summary>
        private double deMinTarget(int row, int col)
        {

            if (ComparisionArray[row, col].Target_dE.dE76_Lab > 20)
                return 10;
            else
                return 0;
        }

        /// <summary>
        /// True when the pair holds the two labels in either order; labels are compared
        /// case-sensitively.
        /// </summary>
        private bool MatchLabels(PointComparision comp, string label1, string label2)
        {
            return (comp.Point1.Label == label1 && comp.Point2.Label == label2)
                || (comp.Point2.Label == label1 && comp.Point1.Label == label2);
        }           

        #region Properties

        public ReadOnlyCollection<string> DeRangeList
        {
            get { return _DeRange; }
            set
            {
                if (value != _DeRange)
                {
                    _DeRange = value;
                    OnPropertyChanged("DeRangeList");
                }
            }
        }

        public ReadOnlyCollection<string> LuminanceRangeList
        {
            get { return _LuminanceRange; }
            set
            {
                if (value != _LuminanceRange)
                {
                    _LuminanceRange = value;
                    OnPropertyChanged("LuminanceRangeList");
                }
            }
        }

        public ReadOnlyCollection<string> CrossCheckList
        {
            get { return _CrossCheck; }
            set
            {
                if (value != _CrossCheck)
                {
                    _CrossCheck = value;
                    OnPropertyChanged("CrossCheckList");
                }
            }
        }

        public bool AllSet
        {
            get { return _AllSet; }
            set
            {
                if (value != _AllSet)
                {
                    _AllSet = value;
                    OnPropertyChanged("AllSet");
                }
            }
        }

        public bool Passed
        {
            get { return _Passed; }
            set
            {
                if (value != _Passed)
                {
                    _Passed = value;
                    OnPropertyChanged("Passed");
                }
            }
        }

        #endregion


        /// <summary>
        /// Unsubscribing stops the data set from calling back into this disposed window; the base
        /// cleanup runs last.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.RunTypeProp.Dispose();
            CurrentDataset.DataChanged -= CurrentDataset_DataChanged;

            base.DisposeManaged();
        }
    }
}
