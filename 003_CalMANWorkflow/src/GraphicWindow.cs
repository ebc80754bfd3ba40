/*
 * Shows a single workflow image on a transparent background. The image starts as the workflow's
 * missing-image placeholder, so that placeholder shows unless restored data supplies another
 * image. Restoring also reapplies the base properties when saved data is given.
 */
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class GraphicWindow : ChildWindow
    {
        public ImageProperty ImageProp { get; private set; }

        protected string filename;

        public GraphicWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(newContext, ChildWindowTypes.GRAPHIC, parent, restoreData, new ChartSubType[1], new RunType[] { RunType.WF_7 })
        {
            ImageProp = new ImageProperty(newContext);
            // Set before RestoreData, so a restored image takes precedence over the placeholder.
            ImageProp.WF_Image = newContext.ParentWorkflow.NamedImages.MISSING_IMAGE;
            ImageProp.RestoreData(restoreData);

            RestoreLocalData(restoreData);

            _Properties.Add(ImageProp);
            TransparentBackground.IsRequested = true;
        }

        public override ChildWindowSaved GetXMLData()
        {
            return base.GetXMLData();
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            RestoreLocalData(restoreData);
        }

        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            InRestore = true;
            // Null restore data skips reloading the base properties, while InRestore is still
            // toggled.
            if (restoreData != null)
            {
                this.BaseProps.RestoreData(restoreData);
            }
            InRestore = false;
        }
    }
}
