using System;
using System.Threading.Tasks;
using Cal.CalIO;
using Xunit;

namespace CalTests
{
    public class Cal010CloseTests
    {
        [Fact]
        public void DynamicControls_DeferredWriteStaysDirtyUntilAnImmediateWriteCommits()
        {
            var controls = new DisplayDynamicControlObject();
            int commits = 0;
            controls.ControlsCommitted += (s, e) => commits++;

            controls.SetControlValue("Brightness", 40, false);
            Assert.True(controls.IsControlsDirty);
            Assert.Equal(0, commits);

            controls.SetControlStringValue("Preset", "Movie", true);
            Assert.False(controls.IsControlsDirty);
            Assert.Equal(1, commits);
            Assert.Equal(40, controls.GetControlValue("Brightness"));
            Assert.Equal("Movie", controls.GetControlTextValue("Preset"));
        }

        [Fact]
        public void DynamicControls_ClearCacheForgetsTheValue()
        {
            var controls = new DisplayDynamicControlObject();
            controls.SetControlValue("Contrast", 50, true);

            Assert.True(controls.ClearCache("Contrast"));
            Assert.True(double.IsNaN(controls.GetControlValue("Contrast")));
            Assert.False(controls.ClearCache("Contrast"));
        }

        [Fact]
        public async Task EPD3_reference_peak_from_a_sample_darker_than_black_returns()
        {
            var solve = Task.Run(() => new GammaEPD3().GetReferenceY_FromPeakY(0.1, 0.04, 0.05));

            Assert.Same(solve, await Task.WhenAny(solve, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.True(await solve < 0.05);
        }
    }
}
