// Stand-in for the Infragistics WPF report viewer (XamReportViewer, v12.2), written from this project's
// calls. It is a plain stand-in for a report renderer: it holds no report engine, so a viewer completes
// its processing as soon as it is loaded, an export writes nothing into the caller's stream, and a print
// sends nothing; each still raises the event the caller waits for, so the caller's flow runs to its end.
using System;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Reports;

namespace Infragistics.Reports
{
    /// <summary>Orientation of a report page.</summary>
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>Paper size of a report page, in device-independent units.</summary>
    public class PaperSize
    {
        public PaperSize(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }
    }
}

namespace Infragistics.Controls.Reports
{
    /// <summary>Page settings of the report shown.</summary>
    public class PageSettings
    {
        public PaperSize PaperSize { get; set; }

        public PageOrientation PageOrientation { get; set; }
    }

    /// <summary>Paper used for printing.</summary>
    public class PaperSettings
    {
        public PaperSettings(PaperSize paperSize, PageOrientation pageOrientation)
        {
            this.PaperSize = paperSize;
            this.PageOrientation = pageOrientation;
        }

        public PaperSize PaperSize { get; private set; }

        public PageOrientation PageOrientation { get; private set; }
    }

    /// <summary>Pages to print.</summary>
    public class PageRange
    {
        public static readonly PageRange All = new PageRange();
    }

    public class ProcessingCompletedEventArgs : EventArgs
    {
    }

    public class ExportCompletedEventArgs : EventArgs
    {
        public ExportCompletedEventArgs(Stream stream, string format)
        {
            this.Stream = stream;
            this.Format = format;
        }

        public Stream Stream { get; private set; }

        public string Format { get; private set; }
    }

    public class PrintFinishedEventArgs : EventArgs
    {
    }

    /// <summary>The report viewer control.</summary>
    public class XamReportViewer : Control
    {
        /// <summary>A4 portrait at 96 dpi.</summary>
        private readonly PageSettings pageSettings = new PageSettings
            {
                PaperSize = new PaperSize(793.7, 1122.5),
                PageOrientation = PageOrientation.Portrait
            };

        public XamReportViewer()
        {
            this.Loaded += (s, e) => this.OnEvent(this.ProcessingCompleted, new ProcessingCompletedEventArgs());
        }

        public event EventHandler<ProcessingCompletedEventArgs> ProcessingCompleted;

        public event EventHandler<ExportCompletedEventArgs> ExportCompleted;

        public event EventHandler<PrintFinishedEventArgs> PrintFinished;

        public PageSettings GetCurrentPageSettings()
        {
            return this.pageSettings;
        }

        /// <summary>Exports the report in the format named ("XLS", "XPS", ...) into the stream, left open for the caller.</summary>
        public void Export(Stream stream, string format)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            stream.Flush();
            this.OnEvent(this.ExportCompleted, new ExportCompletedEventArgs(stream, format));
        }

        public void Print(PaperSettings paperSettings, PrintQueue printQueue, PageRange pageRange)
        {
            this.OnEvent(this.PrintFinished, new PrintFinishedEventArgs());
        }

        private void OnEvent<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
