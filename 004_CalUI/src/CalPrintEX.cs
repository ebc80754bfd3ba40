using System;
using System.Collections.Generic;
using System.Linq;
using CalMAN_Workflow;
using System.Windows;
using System.Printing;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.IO.Packaging;
using System.Windows.Xps.Packaging;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Win32;
using Cal.CalIO;
using System.Windows.Input;
using CalAppPlatform;

namespace CalUI
{
    public static class CalPrintEX
    {
        #region INTERFACE

        public static void PrintReport(Report newReport, Window1VM mainAppContext)
        {
            
            try
            {
                //set the wait cursor
                Cursor origCursor = Application.Current.MainWindow.Cursor;
                Application.Current.MainWindow.Cursor = Cursors.Wait;

                PrintDialog printDialog = new PrintDialog();
                printDialog.UserPageRangeEnabled = true;

                //Set Options
                int width = newReport.PageSizeProp.PageWidth;
                int height = newReport.PageSizeProp.PageHeight;
                // A landscape report swaps the sides. With PageWidth 816 and PageHeight 1056, the
                // content is 1056 by 816.
                int contentWidth = (newReport.PageSizeProp.IsLandscape) ? newReport.PageSizeProp.PageHeight : newReport.PageSizeProp.PageWidth;
                int contentHeight = (newReport.PageSizeProp.IsLandscape) ? newReport.PageSizeProp.PageWidth : newReport.PageSizeProp.PageHeight;
                printDialog.PrintTicket.PageMediaSize = new PageMediaSize(width, height);
                // Landscape is never requested from the printer. BuildReportDoc rotates landscape
                // content itself, and the media stays portrait.
                printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait; //hacky - we force rotate the output so as to scale appropriately
                // These capabilities belong to the default queue. They are fetched again once the
                // user has picked a printer.
                PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
                // The swapped size goes in as the document page size, and the unswapped media size
                // goes in as the canvas content size.
                mainAppContext.FixedDoc = BuildReportDoc(newReport.History.ToList(), mainAppContext, new Size(contentWidth, contentHeight), new Size(width, height), newReport.PageSizeProp.IsLandscape);

                // The cursor is restored before the dialog opens, so the user does not pick a
                // printer under a wait cursor.
                Application.Current.MainWindow.Cursor = origCursor;

                //call .ShowDialog() and check result
                if (printDialog.ShowDialog() == true)
                {
                    // Now that the user has selected a printer, let's resize the canvas to match dimensions for fixed margins
                    capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
                    // Margins depend on the chosen printer's imageable area, so the pages are
                    // refitted only after the dialog returns.
                    UpdateDocForMargin(mainAppContext.FixedDoc, new Size(contentWidth, contentHeight), newReport.PageSizeProp.IsLandscape, capabilities);

                    //supply name for print-queue
                    printDialog.PrintDocument(mainAppContext.FixedDoc.DocumentPaginator, newReport.TitleProp.Title);
                }
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("PRINT_ERROR").Replace("{0}", ex.Message), "", System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public static void PrintDataHistory(DataHistory currentLayout, Window1VM mainAppContext, string title)
        {
            try
            {
                PrintDialog printDialog = new PrintDialog();
                printDialog.UserPageRangeEnabled = true;

                //get page dimensions, convert to WPF font-size-based pixels, and round down
                int height = (int)Math.Floor(11.0 * 96.0);          //standard height in inches times 96 px/in
                // These give 1056 by 816 pixels at 96 pixels per inch for a US Letter page.
                int width = (int)Math.Floor(8.5 * 96.0);            //standard width in inches times 96 px/in
                int contentWidth = width;
                int contentHeight = height;

                //set options
                printDialog.PrintTicket.PageMediaSize = new PageMediaSize(width, height);
                printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait; //hacky - we force rotate the output so as to scale appropriately
                PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

                //call .ShowDialog() and check result
                if (printDialog.ShowDialog() == true)
                {
                    Mouse.SetCursor(Cursors.Wait);
                    try
                    {
                        //build the fixed document to print
                        mainAppContext.FixedDoc = BuildReportDoc(new List<DataHistoryReportPageBase>() { currentLayout }, mainAppContext, new Size(contentWidth, contentHeight), new Size(mainAppContext.CurrentWorkflow.OriginalWindowWidth, mainAppContext.CurrentWorkflow.OriginalWindowHeight), true);
                        // Now that the user has selected a printer, let's resize the canvas to match dimensions for fixed margins
                        capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
                        UpdateDocForMargin(mainAppContext.FixedDoc, new Size(contentWidth, contentHeight), true, capabilities);

                        //supply name for print-queue
                        printDialog.PrintDocument(mainAppContext.FixedDoc.DocumentPaginator, title);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.WriteExceptionMessage(ex);
                        UI_IUserInteraction.ShowUserMessage(Localizer.LOC("PRINT_ERROR").Replace("{0}", ex.Message), "", System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    finally
                    {
                        Mouse.SetCursor(Cursors.Arrow);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("PRINT_ERROR").Replace("{0}", ex.Message), "", System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public static void SaveReportAsPDF(Report newReport, Window1VM mainAppContext)
        {


            try
            {
                // Get Save As Dialog to Open
                SaveFileDialog dlg = new SaveFileDialog();

                dlg.InitialDirectory = mainAppContext.ConfigManager.UsersFileInfo.AllXmlNodes["REPORTS"];
                dlg.AddExtension = true;
                dlg.DefaultExt = ".pdf";
                dlg.Filter = "PDF|*.pdf";
                // Short dates may contain "/", which is not allowed in file names. Replacing it
                // gives names like Title-3_14_2024.
                dlg.FileName = newReport.ParentWorkflow.TitleProp.Title + "-" + DateTime.Now.ToShortDateString().Replace("/", "_");

                int width = newReport.PageSizeProp.PageWidth;
                int height = newReport.PageSizeProp.PageHeight;
                int contentWidth = (newReport.PageSizeProp.IsLandscape) ? newReport.PageSizeProp.PageHeight : newReport.PageSizeProp.PageWidth;
                int contentHeight = (newReport.PageSizeProp.IsLandscape) ? newReport.PageSizeProp.PageWidth : newReport.PageSizeProp.PageHeight;

                //set the wait cursor
                Mouse.SetCursor(Cursors.Wait);
                try
                {
                    //build the fixed document to print
                    mainAppContext.FixedDoc = BuildReportDoc(newReport.History.ToList(), mainAppContext, new Size(contentWidth, contentHeight), new Size(width, height), newReport.PageSizeProp.IsLandscape);

                    //call .ShowDialog() and check result
                    if (dlg.ShowDialog() == true)
                    {
                        // No margin fitting is done for PDF output. The pages keep the size they
                        // were built at.
                        DoSaveReportAsPDF(mainAppContext.FixedDoc, dlg.FileName);
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are only logged. Only errors from setting up the dialog reach
                    // the message box below.
                    AppLogger.WriteExceptionMessage(ex);
                }
                finally
                {
                    //clear the wait cursor
                    Mouse.SetCursor(Cursors.Arrow);
                }
            }
            catch (Exception ex)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("PDF_ERROR").Replace("{0}", ex.Message), "", System.Windows.Forms.MessageBoxIcon.Error);
            }
           
        }

        #endregion

        #region TOOLS
        /// <summary>
        /// Callers pass the rotated page size first and the unrotated content size second. Each
        /// ReportPage appears only when its visibility statement is true, and other page types
        /// always appear.
        /// </summary>
        private static FixedDocument BuildReportDoc(List<DataHistoryReportPageBase> pageList, CalAppContext mainAppContext, Size pageSize, Size ContentSize, bool isLandscape)
        {
            //create the document
            FixedDocument reportDoc = new FixedDocument();

            //container size corresponds to rotated page size to avoid WPF dom FixedPage internal size bounds limit of 3500 pixels
            reportDoc.DocumentPaginator.PageSize = pageSize;

            //for each page in the report generate a FixedPage
            foreach (DataHistoryReportPageBase page in pageList)
            {
                bool canShow = true;
                ReportPage rp = page as ReportPage;
                if (rp != null)
                {
                    canShow = rp.VisibilityProp.Statement.IsTrue;
                }

                if (canShow)
                {
                    FixedPage fixedPageArea = new FixedPage();

                    //create a canvas to host the printable and all children, scale .print canvas content
                    //based on parent report page size parameters
                    PrintableWorkflowCanvas printCanvasArea = new PrintableWorkflowCanvas();
                    printCanvasArea.Name = "contentCanvas";
                    Canvas reportCanvasArea = new Canvas();
                    reportCanvasArea.Name = "reportCanvas";
                    Canvas marginCanvasArea = new Canvas();
                    marginCanvasArea.Name = "marginCanvas";

                    // ORIGINAL SCALING - before fixed margin added
                    printCanvasArea.Width = ContentSize.Width;
                    printCanvasArea.Height = ContentSize.Height;

                    //set the reportCanvas dimensions to the pageset size
                    reportCanvasArea.Width = pageSize.Width;
                    reportCanvasArea.Height = pageSize.Height;
                    marginCanvasArea.Width = pageSize.Width;
                    marginCanvasArea.Height = pageSize.Height;

                    reportCanvasArea.Children.Add(printCanvasArea);

                    //create the container
                    marginCanvasArea.Children.Add(reportCanvasArea);

                    //create the transform group
                    TransformGroup scaleTransforms = new TransformGroup();
                    //create scale transform
                    System.Windows.Media.ScaleTransform printCanvasScale;
                    if (isLandscape)
                    {
                        // After the 90 degree turn, the content's height lies along the page's x
                        // axis, so x is scaled by the page width over the content height. For an
                        // 816 by 1056 page and 1600 by 900 content, this gives 816/900 ≈ 0.91 and
                        // 1056/1600 = 0.66.
                        printCanvasScale = new System.Windows.Media.ScaleTransform(pageSize.Width / ContentSize.Height, pageSize.Height / ContentSize.Width);
                        //create a rotate transform
                        System.Windows.Media.RotateTransform printCanvasRotate = new System.Windows.Media.RotateTransform(90, 0.5, 0.5);
                        scaleTransforms.Children.Add(printCanvasRotate);
                    }
                    else
                    {
                        printCanvasScale = new System.Windows.Media.ScaleTransform(pageSize.Width / (ContentSize.Width), pageSize.Height / (ContentSize.Height));
                    }

                    // The rotation is added first, so the group rotates and then scales.
                    scaleTransforms.Children.Add(printCanvasScale);

                    printCanvasArea.LayoutTransform = scaleTransforms;

                    //NOTE: the printing system doesn't handle WindowsFormsHost correctly, not printing
                    //anything, and leaving them unconstrained causes layout errors.  If the assumption
                    //is that no ChildWindow other than PlotChartWindow will be used here, we can remove
                    //or bypass those.
                    PageContent newPageContent = new PageContent();
                    //Want to exclude Calibrate Now and LOGO 
                    var printedWindows = new List<ChildWindow>();
                    foreach (ChildWindow w in page.ChildWindows)
                    {
                        // The calibrate-now buttons and logo images (action button and graphic
                        // windows) are left out of printed pages.
                        if (w.ItemType != ChildWindowTypes.ACTIONBUTTON && w.ItemType != ChildWindowTypes.GRAPHIC)
                        {
                            printedWindows.Add(w);
                        }
                    }
                    printCanvasArea.ChildWindowSource = printedWindows;

                    //forward the content to a FixedPage
                    fixedPageArea.Children.Add(marginCanvasArea);

                    //make sure the size is set
                    Size fixedPageSize = new Size(reportCanvasArea.Width, reportCanvasArea.Height);
                    // Layout must run at the page size before the page is added, or its content
                    // may have no size when it is paginated.
                    fixedPageArea.Measure(fixedPageSize);
                    fixedPageArea.Arrange(new Rect(new Point(), fixedPageSize));
                    fixedPageArea.UpdateLayout();
                    ((IAddChild)newPageContent).AddChild(fixedPageArea);

                    //add the page to the document
                    reportDoc.Pages.Add(newPageContent);
                    printCanvasArea.DoFullRefresh();
                }
            }
            return reportDoc;
        }

        private static void UpdateDocForMargin(FixedDocument reportDoc, Size pageSize, bool isLandscape, PrintCapabilities capabilities)
        {
            // From here on, each page takes the size of the printer's imageable area.
            reportDoc.DocumentPaginator.PageSize = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
            // For example, an extent of 768 over a width of 816 gives about 0.94.
            double xScale = capabilities.PageImageableArea.ExtentWidth / pageSize.Width;
            double yScale = capabilities.PageImageableArea.ExtentHeight / pageSize.Height;
            double top = capabilities.PageImageableArea.OriginWidth;
            double left = capabilities.PageImageableArea.OriginHeight;
            foreach (PageContent p in reportDoc.Pages)
            {
                try
                {
                    // This relies on the tree built by BuildReportDoc: FixedPage, then the margin
                    // canvas, then the report canvas. The second cast gets the report canvas.
                    Canvas marginCanvas = (Canvas)p.Child.Children[0];
                    Canvas printCanvasArea = (Canvas)marginCanvas.Children[0];

                    // One factor is used for both axes to keep the aspect ratio. The smaller factor
                    // wins, so 0.94 and 0.96 give 0.94.
                    double scale = Math.Min(xScale, yScale);
                    TransformGroup scaleTransform = new TransformGroup();
                    ScaleTransform scaler = new ScaleTransform(scale, scale);
                    scaleTransform.Children.Add(scaler);
                    printCanvasArea.LayoutTransform = scaleTransform;

                    Canvas.SetTop(printCanvasArea, left);
                    Canvas.SetLeft(printCanvasArea, top);

                    marginCanvas.UpdateLayout();

                    Size pageMarginSize = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                    p.Measure(pageMarginSize);
                    p.Arrange(new Rect(new Point(), pageMarginSize));
                    p.UpdateLayout();
                }
                catch
                {
                }
            }
        }

        private static void DoSaveReportAsPDF(FixedDocument reportDoc, string fileName)
        {
            NiXPS.Converter.Initialize("YOUR-NIXPS-LICENSE-KEY");
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The XPS is written to memory first because the converter reads from a
                    // stream, not from a FixedDocument.
                    Package package = Package.Open(stream, FileMode.Create);
                    var xpsDoc = new XpsDocument(package);
                    var docWriter = XpsDocument.CreateXpsDocumentWriter(xpsDoc);
                    docWriter.Write(reportDoc.DocumentPaginator);
                    // Closing the document and then the package flushes the XPS parts into the
                    // stream before it is converted.
                    xpsDoc.Close();
                    package.Close();

                    // FileMode.Create overwrites any existing file with the same name.
                    using (FileStream file = new FileStream(fileName, FileMode.Create))
                    {
                        using (MemoryStream outStream = new MemoryStream())
                        {
                            NiXPS.Converter.XpsToPdf(stream, outStream);

                            byte[] bytes = outStream.ToArray();
                            file.Write(bytes, 0, bytes.Length);
                            outStream.Close();
                        }
                        file.Close();
                    }

                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("ERROR_SAVE_PDF"), Localizer.LOC("ERROR"), System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private static void WaitThenExecute(int sleepMS, Action commmand)
        {
            // Sleeps on a pool thread so the UI stays responsive. It then runs the command on the
            // UI dispatcher, and Invoke blocks the pool thread until the command finishes.
            System.Threading.ThreadPool.QueueUserWorkItem((a) =>
            {
                System.Threading.Thread.Sleep(sleepMS);
                Application.Current.Dispatcher.Invoke(commmand);
            });
        }
        #endregion

    }

}
