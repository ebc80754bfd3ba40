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
    }
}
