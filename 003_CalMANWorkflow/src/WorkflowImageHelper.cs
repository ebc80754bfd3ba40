/*
 * Removes user-defined images that no layout references from a workflow's image collection. It
 * gathers every image referenced by image buttons and image properties across the layouts' page
 * histories. It then deletes each non-system image in the collection that is not in that list,
 * while system images are always kept. Matching uses WorkflowImage equality, so an image counts as
 * used if any referenced image has the same UniqueID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalDB;
using System.Collections.ObjectModel;

namespace CalMAN_Workflow
{
    public static class WorkflowImageHelper
    {
        /// <summary>
        /// Collects images from every layout in every category before trimming, so an image used by
        /// any single layout is kept.
        /// </summary>
        public static void TrimUnusedImages(Workflow workflow)
        {
            List<WorkflowImage> usedImages = new List<WorkflowImage>();
            foreach(var category in workflow.LayoutCategories)
            {
                foreach(var layout in category.Layouts)
                {
                    usedImages.AddRange(GetLayoutBaseImages(layout));
                }
            }
            RemoveUnusedImages(workflow.WorkflowImages, usedImages);
        }

        /// <summary>
        /// Report workflows check their ReportPages as a single layout.
        /// </summary>
        public static void TrimUnusedImages(ReportWorkflow workflow)
        {
            List<WorkflowImage> usedImages = GetLayoutBaseImages(workflow.ReportPages);
            RemoveUnusedImages(workflow.WorkflowImages, usedImages);
        }

        /// <summary>
        /// Walks each page in the layout's History. DataHistory pages also have ten fixed buttons,
        /// which are checked like child windows. Every page's child windows are checked for both
        /// button and image properties.
        /// </summary>
        public static List<WorkflowImage> GetLayoutBaseImages(LayoutReportBase layout)
        {
            List<WorkflowImage> usedImages = new List<WorkflowImage>();
            foreach (var page in layout.History)
            {
                if (page is DataHistory)
                {
                    //Old style industry settings btns
                    var asDataHistory = page as DataHistory;
                    foreach (var btn in new[] { asDataHistory.Button1, asDataHistory.Button2, asDataHistory.Button3, asDataHistory.Button4, asDataHistory.Button5, asDataHistory.Button6, asDataHistory.Button7, asDataHistory.Button8, asDataHistory.Button9, asDataHistory.Button10 })
                    {
                        CheckButtonProp(usedImages, btn);
                    }
                }
                foreach (var window in page.ChildWindows)
                {
                    CheckButtonProp(usedImages, window);
                    CheckImageProp(usedImages,window);
                }
            }
            return usedImages;
        }

        private static void RemoveUnusedImages(ObservableCollection<WorkflowImage> workflowImages, List<WorkflowImage> usedImages)
        {
            var imagesToRemove = new List<WorkflowImage>();

            // Removal waits for a second pass because removing from the collection inside its own
            // foreach would throw.
            foreach(var image in workflowImages)
            {
                if(!usedImages.Contains(image) && !image.IsSystemImage)
                {
                    imagesToRemove.Add(image);
                }
            }
            imagesToRemove.ForEach((unusedImage) =>
            {
                workflowImages.Remove(unusedImage);
            });
        }

        private static void CheckButtonProp(List<WorkflowImage> usedImages, ChildWindow window)
        {
            // Uses an exact type match, so only the first property whose type is ButtonProperty
            // itself is examined, not subclasses. Its image counts only when the button type is
            // ImageButton.
            var buttonProp = (ButtonProperty)window.Properties.FirstOrDefault(prop => prop.GetType() == typeof(ButtonProperty));
            if (buttonProp != null)
            {
                if (buttonProp.StaticButtonDescription.ButtonType == ButtonTypes.ImageButton)
                {
                    CheckAddImage(usedImages, buttonProp.StaticButtonDescription.WF_Image);
                }
            }
        }
        private static void CheckImageProp(List<WorkflowImage> usedImages, ChildWindow window)
        {
            // Like the button check, this uses an exact type match and reads only the first
            // ImageProperty found.
            var imageProp = (ImageProperty)window.Properties.FirstOrDefault(prop => prop.GetType() == typeof(ImageProperty));
            if (imageProp != null)
            {
                CheckAddImage(usedImages, imageProp.WF_Image);
            }
        }
        /// <summary>
        /// Contains uses UniqueID equality, so each image is recorded once.
        /// </summary>
        private static void CheckAddImage(List<WorkflowImage> usedImages, WorkflowImage imageToCheck)
        {
            if (!usedImages.Contains(imageToCheck))
            {
                usedImages.Add(imageToCheck);
            }
        }
    }
}
