/*
 * Provides a dialog window for managing the images of a WorkflowBase, using itself as DataContext
 * for binding. It removes the image behind a clicked row and loads image files either into an
 * existing row or as a new entry at the top of the list. It also trims unused images through
 * WorkflowImageHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using CalMAN_Workflow;
using System.Drawing;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for WorkflowImageEditor.xaml
    /// </summary>
    public partial class WorkflowImageEditor : Window, IWorkflowImageEditor
    {
        public WorkflowBase ImageSource { get; private set; }
        public WorkflowImageEditor(WorkflowBase imageSource)
        {
            Owner = Application.Current.MainWindow;
            ImageSource = imageSource;
            InitializeComponent();
            this.DataContext = this;
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            ImageSource.WorkflowImages.Remove((sender as Button).DataContext as WorkflowImage);
        }

        /// <summary>
        /// A row's button carries its WorkflowImage as DataContext, and that image gets replaced.
        /// Any other button adds a new WorkflowImage with a fresh GUID and the loaded file name at
        /// index 0. Nothing changes if the dialog is cancelled, the file no longer exists or the
        /// image fails to load.
        /// </summary>
        private void FileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openOptions = new Microsoft.Win32.OpenFileDialog();
            openOptions.Filter = CalAppPlatform.Localizer.LOC("FIND_IMAGE_FILTER");
            if (openOptions.ShowDialog() == true)
            {
                if (File.Exists(openOptions.FileName))
                {
                    string fileName;
                    System.Drawing.Image newImg;
                    if (Util.TryLoadImageFromPath(openOptions.FileName, out fileName, out newImg))
                    {
                        if ((sender as Button).DataContext is WorkflowImage)
                        {
                            ((sender as Button).DataContext as WorkflowImage).CurrentFormsImage = newImg;
                        }
                        else
                        {
                            ImageSource.WorkflowImages.Insert(0, new WorkflowImage(Guid.NewGuid().ToString())
                            {
                                Name = fileName,
                                CurrentFormsImage = newImg
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the TrimUnusedImages overload by the concrete workflow type; any other
        /// WorkflowBase is left unchanged.
        /// </summary>
        private void TRIM_IMAGES(object sender, RoutedEventArgs e)
        {
            if (ImageSource is Workflow)
            {
                WorkflowImageHelper.TrimUnusedImages((Workflow)ImageSource);
            }
            else if (ImageSource is ReportWorkflow)
            {
                WorkflowImageHelper.TrimUnusedImages((ReportWorkflow)ImageSource);
            }
        }

        /// <summary>
        /// Returns a Windows Forms DialogResult converted from the WPF result.
        /// </summary>
        public new System.Windows.Forms.DialogResult ShowDialog()
        {
            return CalUI.Util.Convert_WPF_ShowDiaglog(base.ShowDialog());
        }
    }
}
