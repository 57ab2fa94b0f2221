/*
 * Runs the report window's output on its own. After each of the three report viewers finishes
 * processing, a 3-second timer exports that report to Excel. Once all three exports are counted,
 * an appearance workbook is built from up to three images and printing starts. Exports are tallied
 * in completeExportCount, which reaches 3 whether a report was skipped by the user settings,
 * failed, or finished through ExportCompletedHandler. Prints are tallied in completePrintCount
 * over the three reports plus the appearance sheet, and the psychrometric chart is printed from a
 * temporary XPS file once its export completes. The window closes itself when the print count
 * reaches 4.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps;
using Infragistics.Controls.Reports;
using Infragistics.Documents.Excel;
using Infragistics.Reports;
using CommonServiceLocator;
using Unity;
using Midarel.A2A.Common;
using Midarel.A2A.Models;
using Midarel.A2A.Utilities;
using Midarel.A2A.ViewModels;
using Worksheet = Infragistics.Documents.Excel.Worksheet;
using PageRange = Infragistics.Controls.Reports.PageRange;

#endregion

namespace Midarel.A2A.Views
{
    /// <summary>
    ///     空調負荷処理システム レポート画面クラス
    /// </summary>
    public partial class OutputReportView
    {
        #region field

        /// <summary>
        /// These values are compared with XamReportViewer.Name in every switch, so they must match
        /// the viewer names exactly; each name also becomes the Excel file name, e.g.
        /// SelectionResultsReport.xls.
        /// </summary>
        private const string ReportNameSelection = "SelectionResultsReport";
        private const string ReportNameCalculation = "CalculationResultsReport";
        private const string ReportNamePsychrometric = "PsychrometricChartReport";
        /// <summary>
        /// File name resolved through ApplicationUtility.GetAppPath. ExecutePrint writes the chart
        /// export here, and PrintPsychrometricChart prints it and then deletes it.
        /// </summary>
        private const string TemporaryXps = "temporary.xps";

        /// <summary>
        /// Counts the three reports as they are exported, skipped or failed; the appearance
        /// workbook and printing start when it reaches 3. It is never reset, so each window
        /// instance runs once.
        /// </summary>
        private int completeExportCount;
        /// <summary>
        /// Counts the four print outputs (three reports plus appearance) as they are done, skipped
        /// or failed; the window closes when it reaches 4.
        /// </summary>
        private int completePrintCount;

        /// <summary>
        /// One timer per report viewer, so each viewer's delayed export is scheduled separately;
        /// the tick handlers stop their own timer so each export runs once.
        /// </summary>
        private DispatcherTimer dispatcherTimer1;
        private DispatcherTimer dispatcherTimer2;
        private DispatcherTimer dispatcherTimer3;

        #endregion

        #region constructor

        /// <summary>
        ///     空調負荷処理システム レポート画面クラスのコンストラクタ
        /// </summary>
        /// <param name="viewModel">レポート画面ViewModel</param>
        public OutputReportView(ReportViewModel viewModel)
        {
            InitializeComponent();
            // ExcelAppearance casts DataContext back to ReportViewModel, so the view relies on
            // this being that type.
            DataContext = viewModel;
        }

        #endregion

        #region event

        /// <summary>
        ///     ProcessingCompletedイベントハンドラ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">ProcessingCompletedEventArgs</param>
        private void ProcessingCompletedHandler(object sender, ProcessingCompletedEventArgs e)
        {
            // Name of the sender viewer picks which timer and tick handler are used below.
            var report = (XamReportViewer)sender;
            // Work is queued on the viewer's dispatcher so the timer is created and started on the
            // UI thread.
            report.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DispatcherTimer timer = null;
                    EventHandler timerHandler = null;

                    switch (report.Name)
                    {
                        case ReportNameSelection:
                            this.dispatcherTimer1 = new DispatcherTimer(DispatcherPriority.Normal);
                            timer = this.dispatcherTimer1;
                            timerHandler = this.TimerHandler1;
                            break;
                        case ReportNameCalculation:
                            this.dispatcherTimer2 = new DispatcherTimer(DispatcherPriority.Normal);
                            timer = this.dispatcherTimer2;
                            timerHandler = this.TimerHandler2;
                            break;
                        case ReportNamePsychrometric:
                            this.dispatcherTimer3 = new DispatcherTimer(DispatcherPriority.Normal);
                            timer = this.dispatcherTimer3;
                            timerHandler = this.TimerHandler3;
                            break;
                    }
                    // Export starts 3 seconds after processing completes, not inside the
                    // completion event itself.
                    timer.Interval = new TimeSpan(0, 0, 0, 3);
                    timer.Tick += timerHandler;
                    timer.Start();
                }));
        }

        /// <summary>
        /// Stops its timer before exporting so the 3-second tick fires only once; TimerHandler2 and
        /// TimerHandler3 follow the same pattern for their viewers.
        /// </summary>
        private void TimerHandler1(object sender, EventArgs e)
        {
            this.dispatcherTimer1.Stop();
            var report = this.SelectionResultsReport;
            report.Dispatcher.BeginInvoke(new Action(() => this.ExportExcel(report)));
        }

        private void TimerHandler2(object sender, EventArgs e)
        {
            this.dispatcherTimer2.Stop();
            var report = this.CalculationResultsReport;
            report.Dispatcher.BeginInvoke(new Action(() => this.ExportExcel(report)));
        }

        private void TimerHandler3(object sender, EventArgs e)
        {
            this.dispatcherTimer3.Stop();
            var report = this.PsychrometricChartReport;
            report.Dispatcher.BeginInvoke(new Action(() => this.ExportExcel(report)));
        }

        /// <summary>
        ///     Excel出力を実行します。
        /// </summary>
        /// <param name="report">レポートビューア</param>
        private void ExportExcel(XamReportViewer report)
        {
            // User settings are resolved through the Unity container on each call, not cached.
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            var setting = container.Resolve<IUserSetting>();
            switch (report.Name)
            {
                case ReportNameSelection:
                    // A report switched off in the settings still counts as done, so the total can
                    // reach 3 and the appearance step is not held up. The other two cases do the
                    // same.
                    if (!setting.OutputExcel.Selection)
                    {
                        this.completeExportCount++;
                        if (this.completeExportCount >= 3)
                        {
                            this.ExcelAppearance();
                        }
                        return;
                    }
                    break;
                case ReportNameCalculation:
                    if (!setting.OutputExcel.Calculation)
                    {
                        this.completeExportCount++;
                        if (this.completeExportCount >= 3)
                        {
                            this.ExcelAppearance();
                        }
                        return;
                    }
                    break;
                case ReportNamePsychrometric:
                    if (!setting.OutputExcel.PsychrometricChart)
                    {
                        this.completeExportCount++;
                        if (this.completeExportCount >= 3)
                        {
                            this.ExcelAppearance();
                        }
                        return;
                    }
                    break;
            }

            FileStream outputStream = null;
            try
            {
                // Writes to OutputPath combined with the viewer name plus .xls, overwriting an
                // existing file because of FileMode.Create.
                var filePath = Path.Combine(setting.OutputExcel.OutputPath, report.Name + ".xls");
                outputStream = new FileStream(filePath, FileMode.Create);
                // Export reports its end through ExportCompletedHandler, which closes the stream
                // and counts this report; the stream is therefore left open here on success.
                report.Export(outputStream, "XLS");
            }
            catch (Exception ex)
            {
                // On failure the stream is closed here and the report is counted anyway, so one
                // bad export does not stop the rest of the run.
                if (outputStream != null)
                {
                    outputStream.Close();
                }
                Trace.Write(ex);
                this.completeExportCount++;
                if (this.completeExportCount >= 3)
                {
                    this.ExcelAppearance();
                }
            }
        }

        /// <summary>
        ///     ExportCompletedイベントハンドラ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">ExportCompletedEventArgs</param>
        private void ExportCompletedHandler(object sender, ExportCompletedEventArgs e)
        {
            // Handles both kinds of export: XLS exports from ExportExcel and the XPS export of the
            // chart from ExecutePrint.
            if (e.Stream != null)
            {
                // Closing the stream is queued on the dispatcher; for XPS the close is queued
                // ahead of PrintPsychrometricChart, so the temporary file is flushed before it is
                // printed.
                this.Dispatcher.BeginInvoke(new Action(() => { e.Stream.Close(); }));

                switch (e.Format)
                {
                    case "XLS":
                        this.completeExportCount++;
                        // Third counted export starts the appearance workbook and printing.
                        if (this.completeExportCount >= 3)
                        {
                            this.Dispatcher.BeginInvoke(new Action(this.ExcelAppearance));
                        }
                        break;
                    case "XPS":
                        // XPS is only used for the psychrometric chart, so a finished XPS export
                        // means the temporary file is ready to print.
                        this.Dispatcher.BeginInvoke(new Action(this.PrintPsychrometricChart));
                        break;
                }
            }
        }

        /// <summary>
        ///     空調負荷計算結果出力をExcel出力します。
        /// </summary>
        private void ExcelAppearance()
        {
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            var setting = container.Resolve<IUserSetting>();
            var viewModel = (ReportViewModel)DataContext;

            // With appearance output disabled the workbook is skipped, but ExecutePrint at the end
            // still runs.
            if (setting.OutputExcel.Appearance)
            {
                var wb = new Workbook();
                // Saved in the older .xls format to match the report exports.
                wb.SetCurrentFormat(WorkbookFormat.Excel97To2003);
                var ws = wb.Worksheets.Add(Properties.Resources.MainToolBarView_AppearanceButton);
                // Column 21 is the last column of the print area set below, so its width affects
                // how the images fit the page width.
                ws.Columns[21].SetWidth(36, WorksheetColumnWidthUnit.Point);

                MemoryStream tiffStream1 = null;
                MemoryStream tiffStream2 = null;
                MemoryStream tiffStream3 = null;

                // Each of the three image blocks is independent: a missing path skips it, and any
                // decode or load error is traced without stopping the others.
                if (!string.IsNullOrEmpty(viewModel.AppearanceImage1))
                {
                    try
                    {
                        tiffStream1 = new MemoryStream();
                        // The first frame of the source image is re-encoded as TIFF into memory so
                        // a System.Drawing.Bitmap can be built from the stream for WorksheetImage.
                        var decoder = BitmapDecoder.Create(
                            new Uri(viewModel.AppearanceImage1), BitmapCreateOptions.None, BitmapCacheOption.Default);
                        var encoder = new TiffBitmapEncoder();
                        encoder.Frames.Add(decoder.Frames[0]);
                        encoder.Save(tiffStream1);

                        var img = new WorksheetImage(new Bitmap(tiffStream1));
                        // Image 1 spans rows 0 to 63 and columns 0 to 22; images 2 and 3 use rows
                        // 63 to 126 and 126 to 189, one image per printed page.
                        img.TopLeftCornerCell = ws.Rows[0].Cells[0];
                        img.TopLeftCornerPosition = new PointF(0, 0);
                        img.BottomRightCornerCell = ws.Rows[63].Cells[22];
                        img.BottomRightCornerPosition = new PointF(0, 0);
                        // Row 62 is the last row before the next image's anchor row; 116 sets its
                        // height so the image block fills its page.
                        ws.Rows[62].Height = 116;
                        // Transparent outline and fill leave only the picture visible.
                        img.Outline = ShapeOutline.FromColor(System.Drawing.Color.Transparent);
                        img.Fill = ShapeFill.FromColor(System.Drawing.Color.Transparent);
                        ws.Shapes.Add(img);
                    }
                    catch (Exception ex)
                    {
                        Trace.Write(ex);
                    }
                }
                if (!string.IsNullOrEmpty(viewModel.AppearanceImage2))
                {
                    try
                    {
                        tiffStream2 = new MemoryStream();
                        var decoder = BitmapDecoder.Create(
                            new Uri(viewModel.AppearanceImage2), BitmapCreateOptions.None, BitmapCacheOption.Default);
                        var encoder = new TiffBitmapEncoder();
                        encoder.Frames.Add(decoder.Frames[0]);
                        encoder.Save(tiffStream2);

                        var img = new WorksheetImage(new Bitmap(tiffStream2));
                        img.TopLeftCornerCell = ws.Rows[63].Cells[0];
                        img.TopLeftCornerPosition = new PointF(0, 0);
                        img.BottomRightCornerCell = ws.Rows[126].Cells[22];
                        img.BottomRightCornerPosition = new PointF(0, 0);
                        ws.Rows[125].Height = 116;
                        img.Outline = ShapeOutline.FromColor(System.Drawing.Color.Transparent);
                        img.Fill = ShapeFill.FromColor(System.Drawing.Color.Transparent);
                        ws.Shapes.Add(img);
                    }
                    catch (Exception ex)
                    {
                        Trace.Write(ex);
                    }
                }
                if (!string.IsNullOrEmpty(viewModel.AppearanceImage3))
                {
                    try
                    {
                        tiffStream3 = new MemoryStream();
                        var decoder = BitmapDecoder.Create(
                            new Uri(viewModel.AppearanceImage3), BitmapCreateOptions.None, BitmapCacheOption.Default);
                        var encoder = new TiffBitmapEncoder();
                        encoder.Frames.Add(decoder.Frames[0]);
                        encoder.Save(tiffStream3);

                        var img = new WorksheetImage(new Bitmap(tiffStream3));
                        img.TopLeftCornerCell = ws.Rows[126].Cells[0];
                        img.TopLeftCornerPosition = new PointF(0, 0);
                        img.BottomRightCornerCell = ws.Rows[189].Cells[22];
                        img.BottomRightCornerPosition = new PointF(0, 0);
                        ws.Rows[188].Height = 116;
                        img.Outline = ShapeOutline.FromColor(System.Drawing.Color.Transparent);
                        img.Fill = ShapeFill.FromColor(System.Drawing.Color.Transparent);
                        ws.Shapes.Add(img);
                    }
                    catch (Exception ex)
                    {
                        Trace.Write(ex);
                    }
                }

                try
                {
                    // Print setup errors are traced but do not stop the workbook from being saved.
                    ws.PrintOptions.Reset();
                    ws.PrintOptions.TopMargin = 0;
                    ws.PrintOptions.BottomMargin = 0;
                    ws.PrintOptions.LeftMargin = 0;
                    ws.PrintOptions.RightMargin = 0;
                    ws.PrintOptions.PrintRowAndColumnHeaders = false;
                    ws.PrintOptions.FooterMargin = 0;
                    ws.PrintOptions.HeaderMargin = 0;
                    ws.PrintOptions.CenterHorizontally = true;
                    ws.PrintOptions.CenterVertically = true;
                    ws.PrintOptions.PaperSize = Infragistics.Documents.Excel.PaperSize.A4;
                    ws.PrintOptions.Orientation = Infragistics.Documents.Excel.Orientation.Default;
                    ws.PrintOptions.PrintAreas.Clear();
                    // Print area covers rows 0 to 187 and columns 0 to 21, the area the three
                    // images occupy.
                    ws.PrintOptions.PrintAreas.Add(new WorksheetRegion(ws, 0, 0, 187, 21));
                    ws.PrintOptions.ClearPageBreaks();
                    // Page breaks at rows 63, 126 and 188 match the image anchors, so each image
                    // prints on its own page.
                    ws.PrintOptions.InsertPageBreak(ws.Rows[63]);
                    ws.PrintOptions.InsertPageBreak(ws.Rows[126]);
                    ws.PrintOptions.InsertPageBreak(ws.Rows[188]);
                    // Fit-to-pages with 1 page across and 3 down scales the area so the three
                    // pages each take one A4 sheet.
                    ws.PrintOptions.ScalingType = ScalingType.FitToPages;
                    ws.PrintOptions.MaxPagesHorizontally = 1;
                    ws.PrintOptions.MaxPagesVertically = 3;
                }
                catch (Exception ex)
                {
                    Trace.Write(ex);
                }

                Stream outputStream = null;
                try
                {
                    // Saved as Appearance.xls next to the report exports, overwriting any earlier
                    // file.
                    var filePath = Path.Combine(setting.OutputExcel.OutputPath, "Appearance.xls");
                    outputStream = new FileStream(filePath, FileMode.Create);
                    wb.Save(outputStream);
                }
                catch (Exception ex)
                {
                    Trace.Write(ex);
                }
                finally
                {
                    // Output and TIFF streams are closed here whether saving worked or not; TIFF
                    // streams from skipped images stay null.
                    if (outputStream != null)
                    {
                        outputStream.Close();
                    }
                    if (tiffStream1 != null)
                    {
                        tiffStream1.Close();
                    }
                    if (tiffStream2 != null)
                    {
                        tiffStream2.Close();
                    }
                    if (tiffStream3 != null)
                    {
                        tiffStream3.Close();
                    }
                }
            }

            // Printing always follows the Excel step, whether or not the appearance workbook was
            // built.
            this.ExecutePrint();
        }

        /// <summary>
        ///     空調負荷計算結果を印刷します。
        /// </summary>
        private void ExecutePrint()
        {
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            var setting = container.Resolve<IUserSetting>();

            // Fixed order: selection, calculation, then psychrometric chart.
            var reportViewers = new List<XamReportViewer>
                {
                    this.SelectionResultsReport, this.CalculationResultsReport, this.PsychrometricChartReport
                };

            foreach (var report in reportViewers)
            {
                switch (report.Name)
                {
                    case ReportNameSelection:
                        // A report switched off for printing is counted as done right away so the
                        // total can still reach 4.
                        if (!setting.OutputPrint.Selection)
                        {
                            this.completePrintCount++;
                            continue;
                        }
                        break;
                    case ReportNameCalculation:
                        if (!setting.OutputPrint.Calculation)
                        {
                            this.completePrintCount++;
                            continue;
                        }
                        break;
                    case ReportNamePsychrometric:
                        if (!setting.OutputPrint.PsychrometricChart)
                        {
                            this.completePrintCount++;
                            continue;
                        }

                        // The chart is not printed directly: it is exported to the temporary XPS
                        // file, and ExportCompletedHandler then calls PrintPsychrometricChart,
                        // which counts it.
                        Stream outputStream = null;
                        try
                        {
                            var filePath = ApplicationUtility.GetAppPath(TemporaryXps);
                            outputStream = new FileStream(filePath, FileMode.Create);
                            report.Export(outputStream, "XPS");
                        }
                        catch (Exception ex)
                        {
                            if (outputStream != null)
                            {
                                outputStream.Close();
                            }
                            Trace.Write(ex);
                            // A failed XPS export counts the chart as done, since no print will
                            // follow.
                            this.completePrintCount++;
                        }
                        // Skips the direct print below for the chart in every case.
                        continue;
                }

                // Selection and calculation reports print to the default queue with the viewer's
                // current paper size and orientation, all pages; their count comes from
                // PrintFinishedHandler.
                var printServer = new LocalPrintServer();
                var printQueue = printServer.DefaultPrintQueue;
                var pageSettings = report.GetCurrentPageSettings();
                var paperSettings = new PaperSettings(pageSettings.PaperSize, pageSettings.PageOrientation);
                report.Print(paperSettings, printQueue, PageRange.All);
            }

            // The appearance sheet is counted whether it is skipped or printed, as PrintAppearance
            // catches its own errors.
            if (!setting.OutputPrint.Appearance)
            {
                this.completePrintCount++;
            }
            else
            {
                this.PrintAppearance();
                this.completePrintCount++;
            }
            // Count reaches 4 here only if every other output was already counted, e.g. all report
            // printing switched off; otherwise a later handler closes the window.
            if (this.completePrintCount >= 4)
            {
                this.Close();
            }
        }

        /// <summary>
        ///     空調負荷の空気線図印刷を実行します。
        /// </summary>
        private void PrintPsychrometricChart()
        {
            // Same path that ExecutePrint exported the chart to.
            var tmpFilePath = ApplicationUtility.GetAppPath(TemporaryXps);
            try
            {
                var printServer = new LocalPrintServer();
                var printQueue = printServer.DefaultPrintQueue;
                // Print ticket is set to landscape, one copy and borderless before the XPS file is
                // sent to the default queue.
                printQueue.CurrentJobSettings.CurrentPrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
                printQueue.CurrentJobSettings.CurrentPrintTicket.CopyCount = 1;
                printQueue.CurrentJobSettings.CurrentPrintTicket.PageBorderless = PageBorderless.Borderless;
                var writer = PrintQueue.CreateXpsDocumentWriter(printQueue);
                writer.Write(tmpFilePath);
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
            }
            finally
            {
                // Temporary file is removed and the chart is counted even if printing failed.
                if (File.Exists(tmpFilePath))
                {
                    File.Delete(tmpFilePath);
                }
                this.completePrintCount++;
            }
            if (this.completePrintCount >= 4)
            {
                this.Close();
            }
        }


        /// <summary>
        /// Prints the three appearance images on landscape pages through FixDoc, with each image
        /// scaled to the default queue's page size. Errors are traced and nothing is counted here;
        /// ExecutePrint counts it.
        /// </summary>
        private void PrintAppearance()
        {
            try
            {
                var queue = LocalPrintServer.GetDefaultPrintQueue();
                var pt = queue.DefaultPrintTicket;

                // Scales the image so that it fits the page turned sideways: page height is
                // divided by image width and page width by image height, and the smaller ratio
                // wins. Example: A4 at 793.7 × 1122.5 and an image of 1200 × 900 give 1122.5/1200
                // ≈ 0.935 and 793.7/900 ≈ 0.882, so 0.882 is used and the image becomes about 1058
                // × 794. If the image has no source or the page size is unknown, the size ends up
                // 0 × 0.
                Action<FixedPage, System.Windows.Controls.Image> fitToPage = (fixPage, image) =>
                    {
                        var ratioHeight = pt.PageMediaSize.Height.HasValue
                            ? pt.PageMediaSize.Height.Value / (image.Source == null ? 0 : image.Source.Width)
                            : 0;
                        var ratioWidth = pt.PageMediaSize.Width.HasValue
                            ? pt.PageMediaSize.Width.Value / (image.Source == null ? 0 : image.Source.Height)
                            : 0;
                        var ratio = ratioHeight <= ratioWidth ? ratioHeight : ratioWidth;
                        var imgSize = new System.Windows.Size(
                            image.Source == null ? 0 : image.Source.Width * ratio,
                            image.Source == null ? 0 : image.Source.Height * ratio);
                        image.Stretch = Stretch.Uniform;
                        image.StretchDirection = StretchDirection.Both;
                        image.Width = imgSize.Width;
                        image.Height = imgSize.Height;
                        // Measure and Arrange are called by hand because the pages are printed
                        // without being shown, so layout would not otherwise run.
                        image.Measure(imgSize);
                        image.Arrange(new Rect(imgSize));

                        // Page is sized to the scaled image, so each FixedPage is exactly as big
                        // as its picture.
                        fixPage.Height = imgSize.Height;
                        fixPage.Width = imgSize.Width;
                        fixPage.Measure(imgSize);
                        fixPage.Arrange(new Rect(imgSize));
                        fixPage.UpdateLayout();
                    };

                fitToPage(this.FixPage1, this.AppearanceImage1);
                fitToPage(this.FixPage2, this.AppearanceImage2);
                fitToPage(this.FixPage3, this.AppearanceImage3);

                // New ticket, not the queue default: landscape, one copy, borderless, high quality
                // and resolution, matching the sideways fit above.
                var pt2 = new System.Printing.PrintTicket();
                pt2.PageOrientation = System.Printing.PageOrientation.Landscape;
                pt2.CopyCount = 1;
                pt2.PageBorderless = System.Printing.PageBorderless.Borderless;
                pt2.OutputQuality = System.Printing.OutputQuality.High;
                pt2.PageResolution =
                    new System.Printing.PageResolution(System.Printing.PageQualitativeResolution.High);
                
                var writer = PrintQueue.CreateXpsDocumentWriter(queue);
                writer.Write(this.FixDoc.DocumentPaginator, pt2);
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
            }
        }
        /// <summary>
        ///     PrintFinishedイベントハンドラ
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">PrintFinishedEventArgs</param>
        private void PrintFinishedHandler(object sender, PrintFinishedEventArgs e)
        {
            // Called when a viewer's direct print ends, which counts the selection and calculation
            // reports; the close is queued on the dispatcher once all four outputs are counted.
            this.completePrintCount++;
            if (this.completePrintCount >= 4)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { this.Close(); }));
            }
        }

        #endregion
    }
}
