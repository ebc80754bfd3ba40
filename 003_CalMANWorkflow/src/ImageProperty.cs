using System.Collections.ObjectModel;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The workflow image a graphic panel shows, chosen from the workflow's images and saved by
    /// its unique ID; an ID no longer among them leaves the image as it was.
    /// </summary>
    public class ImageProperty : PropertiesControlVM
    {
        private const string IMAGE_ID_KEY = "ImageID";
        private readonly ChildWindowBaseVM TheChildContext;

        public ImageProperty(ChildWindowBaseVM childContext)
        {
            this.DisplayOrder = 1;
            TheChildContext = childContext;
        }

        public ObservableCollection<WorkflowImage> AllImages
        {
            get { return TheChildContext.ParentWorkflow.WorkflowImages; }
        }

        private WorkflowImage _WF_Image;
        public WorkflowImage WF_Image
        {
            get { return _WF_Image; }
            set
            {
                if (_WF_Image != value)
                {
                    _WF_Image = value;
                    OnPropertyChanged("WF_Image");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            if (restoreData != null && restoreData.Properties.TryFindNode(IMAGE_ID_KEY, out node))
            {
                WorkflowImage saved = AllImages.FirstOrDefault(image => image.UniqueID == node.Value);
                if (saved != null)
                {
                    WF_Image = saved;
                }
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            if (WF_Image != null)
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(IMAGE_ID_KEY, WF_Image.UniqueID));
            }
        }
    }
}
