using System.Collections.Generic;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Edits the target gamut of a context. SetupQuickGamut prepares a context of its own in which
    /// ReadAllGamutData reads the display's white and primaries; once its wait handle is set,
    /// CurrentGamut holds the measured coordinates. A context made here is removed on Dispose.
    /// </summary>
    public class GamutTargetEditorVM : SimpleDependencyObject
    {
        private readonly ChildWindowBaseVM ownerContext;
        private CalContext quickContext;

        public GamutTargetEditorVM(ChildWindowBaseVM ownerContext)
        {
            this.ownerContext = ownerContext;
            GamutContext = ownerContext.ChildCalContext as CalContext;
            if (GamutContext != null)
            {
                CurrentGamut = GamutContext.Options.GamutCoordinates;
            }
        }

        public CalContext GamutContext { get; private set; }

        public CalGamut CurrentGamut { get; private set; }

        /// <summary>
        /// A gamut made by this editor is marked temporary (not saved with the named gamuts).
        /// </summary>
        public bool NewGamutIsTemp { get; set; }

        public IEnumerable<CalLevels> BlackAndWhiteRamps
        {
            get { return GamutContext.Options.AvailableGrayscaleLevels; }
        }

        /// <summary>
        /// Makes the context the quick gamut is read in and a new gamut to fill; disable10bit reads
        /// the patterns at 8 bit.
        /// </summary>
        public void SetupQuickGamut(bool disable10bit)
        {
            quickContext = ownerContext.TheContextManager.GetNewContext(new OptionsMaster("QuickGamut"));
            GamutContext = quickContext;
            if (disable10bit)
            {
                GamutContext.Options.Is8Bit = true;
            }
            CurrentGamut = new CalGamut(Localizer.LOC("Quick Gamut")) { Temp = NewGamutIsTemp };
            OnPropertyChanged("GamutContext");
            OnPropertyChanged("CurrentGamut");
        }

        /// <summary>
        /// Reads the gamut patterns; the returned handle is set after the measured white and
        /// primaries have been copied into CurrentGamut.
        /// </summary>
        public WaitHandle ReadAllGamutData()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            ContextIOCommand read = new ContextIOCommand(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadAll), GamutContext);
            IOManager.Instance.EnqueueSyncCommand(read);
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    read.WaitHandle.WaitOne();
                    SetGamutFromMeasures();
                }
                finally
                {
                    done.Set();
                }
            });
            return done;
        }

        private void SetGamutFromMeasures()
        {
            GamutDataSet gamutData = GamutContext.Data.GamutData;

            gamutData.GoToColor(GamutColor.White);
            MeasureDataPoint white = gamutData.GetCurrentSingleMeasure();
            CurrentGamut.White.SetAll(white.x, white.y);

            gamutData.GoToColor(GamutColor.Red);
            MeasureDataPoint red = gamutData.GetCurrentSingleMeasure();
            CurrentGamut.Red.SetAll(red.x, red.y, red.Yn);

            gamutData.GoToColor(GamutColor.Green);
            MeasureDataPoint green = gamutData.GetCurrentSingleMeasure();
            CurrentGamut.Green.SetAll(green.x, green.y, green.Yn);

            gamutData.GoToColor(GamutColor.Blue);
            MeasureDataPoint blue = gamutData.GetCurrentSingleMeasure();
            CurrentGamut.Blue.SetAll(blue.x, blue.y, blue.Yn);
        }

        protected override void DisposeManaged()
        {
            if (quickContext != null)
            {
                ownerContext.TheContextManager.RemoveContext(quickContext);
                quickContext = null;
            }
            base.DisposeManaged();
        }
    }
}
