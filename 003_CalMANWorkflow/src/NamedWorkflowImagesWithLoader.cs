using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Fills the named images with the program's built-in images, and hands out the same instance
    /// for a saved built-in image so that each is held once.
    /// </summary>
    public class NamedWorkflowImagesWithLoader : NamedWorkflowImages
    {
        public void InitializeImages()
        {
            foreach (WorkflowImageTypes imageType in Enum.GetValues(typeof(WorkflowImageTypes)))
            {
                if (imageType != WorkflowImageTypes.USER_DEFINED && GetNamedImage(imageType) == null)
                {
                    byte[] imageData;
                    string name;
                    if (UI_Provider.GetDefaultImage(imageType, out imageData, out name))
                    {
                        SetNamedImage(imageType, new WorkflowImage(imageType, name, imageType.ToString(), imageData));
                    }
                }
            }
        }

        /// <summary>
        /// A built-in image is saved without its data, so it is taken from the program's images.
        /// </summary>
        public WorkflowImage CreateWorkflowImage(XML_WorkflowImage restoreData)
        {
            WorkflowImageTypes builtIn;
            if (restoreData.ImageIsResource && Enum.TryParse(restoreData.ImageType, out builtIn))
            {
                InitializeImages();
                return GetNamedImage(builtIn);
            }
            WorkflowImage image = new WorkflowImage(restoreData);
            if (image.ImageType != WorkflowImageTypes.USER_DEFINED)
            {
                WorkflowImage named = GetNamedImage(image.ImageType);
                if (named != null)
                {
                    return named;
                }
                SetNamedImage(image.ImageType, image);
            }
            return image;
        }

        WorkflowImage GetNamedImage(WorkflowImageTypes imageType)
        {
            System.Reflection.PropertyInfo property = typeof(NamedWorkflowImages).GetProperty(imageType.ToString());
            return property != null ? property.GetValue(this, null) as WorkflowImage : null;
        }

        void SetNamedImage(WorkflowImageTypes imageType, WorkflowImage image)
        {
            System.Reflection.PropertyInfo property = typeof(NamedWorkflowImages).GetProperty(imageType.ToString());
            if (property != null)
            {
                property.SetValue(this, image, null);
            }
        }
    }
}
