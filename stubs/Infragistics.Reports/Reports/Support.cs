// Stand-in for the Infragistics report core (resources, versioning, primitives, logging, licensing
// helpers, expressions), written from this project's calls. Not the vendor's code.
namespace Infragistics.Reports
{
    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>User-visible texts of the engine.</summary>
    public static class SR
    {
        public static string CannotRestartUnfinishedProccessingcursor { get { return "A processor can only be restarted before it starts or after it finishes."; } }
        public static string ExporterErrorMsg { get { return "The report could not be exported."; } }
        public static string ImageProcessingErrorMsg { get { return "The image could not be processed."; } }
        public static string NotEnoughSpaceForContentErrorMsg { get { return "There is not enough space on the page for the content."; } }
        public static string RIAServicesConnectionTimeOutErrorMsg { get { return "The RIA services data source timed out."; } }
        public static string RIAServicesGeneralErrorErrorMsg { get { return "The RIA services data source failed."; } }
        public static string ScenarioNotImplementedErrorMsg { get { return "This scenario is not implemented."; } }
        public static string UnknownDataProviderErrorMsg { get { return "Unknown data source type."; } }

        public static string ConnectionNotFoundErrorMsg(object dataSource) { return Format("No connection was found for data source '{0}'.", dataSource); }
        public static string InvalidDataContexErrorMsg(object expression) { return Format("'{0}' is not a valid data context.", expression); }
        public static string InvalidDataSourceReferenceErrorMsg(object name, object item) { return Format("Data source '{0}' referenced by '{1}' does not exist.", name, item); }
        public static string MissingSqlParameterErrorMsg(object parameter, object dataSource) { return Format("Parameter '{0}' of data source '{1}' has no value.", parameter, dataSource); }
        public static string ReportDefinitionLoadErrorMsg(object version, object current) { return Format("Report version {0} is newer than the engine's version {1}.", version, current); }
        public static string ReportItemProcessorErrorMsg(object item) { return Format("Processing of '{0}' failed.", item); }
        public static string ReportMigrationErrorMsg(object version, object current) { return Format("Report version {0} could not be migrated to version {1}.", version, current); }

        private static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }

    public sealed class ReportVersion : IComparable<ReportVersion>
    {
        public static readonly ReportVersion CurrentVersion = new ReportVersion(12, 2);

        public ReportVersion(int major, int minor)
        {
            this.Major = major;
            this.Minor = minor;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }

        public static ReportVersion Parse(string text)
        {
            var parts = text.Split('.');
            return new ReportVersion(int.Parse(parts[0], CultureInfo.InvariantCulture),
                parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0);
        }

        public int CompareTo(ReportVersion other)
        {
            return this.Major != other.Major ? this.Major.CompareTo(other.Major) : this.Minor.CompareTo(other.Minor);
        }

        public static bool operator <(ReportVersion a, ReportVersion b) { return a.CompareTo(b) < 0; }
        public static bool operator >(ReportVersion a, ReportVersion b) { return a.CompareTo(b) > 0; }

        public override string ToString()
        {
            return this.Major.ToString(CultureInfo.InvariantCulture) + "." + this.Minor.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Migrating older report definitions is part of the core this stand-in leaves out.</summary>
    public static class ReportMigrator
    {
        public static void Migrate(Stream input, Stream output)
        {
            throw new NotSupportedException("Migrating a report definition needs the report core, which this stand-in leaves out.");
        }
    }
}

namespace Infragistics.Reports.Primitives
{
    /// <summary>A rectangle in pixels; setting Width/Height moves Right/Bottom.</summary>
    public class Rectangle
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public double Right
        {
            get { return this.Left + this.Width; }
            set { this.Width = value - this.Left; }
        }

        public double Bottom
        {
            get { return this.Top + this.Height; }
            set { this.Height = value - this.Top; }
        }

        public void ResizeBy(double dx, double dy)
        {
            this.Width += dx;
            this.Height += dy;
        }
    }
}

namespace Infragistics.Reports.Controls
{
    /// <summary>Renders report items to bitmaps for an export; handed through only.</summary>
    public interface IBitmapRenderingService
    {
    }
}

namespace Infragistics.Reports.Logging
{
    using System;
    using System.Diagnostics;
    using System.Globalization;

    public interface ILogger
    {
        void Info(string message);
        void InfoFormatted(string format, params object[] args);
        void Error(string message, Exception exception);
    }

    /// <summary>Loggers that write to System.Diagnostics.Trace under a dotted category.</summary>
    public static class LogManager
    {
        public static ILogger GetLogger(params string[] category)
        {
            return new TraceLogger(string.Join(".", category));
        }

        private sealed class TraceLogger : ILogger
        {
            private readonly string category;

            public TraceLogger(string category)
            {
                this.category = category;
            }

            public void Info(string message)
            {
                Trace.WriteLine(message, this.category);
            }

            public void InfoFormatted(string format, params object[] args)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args), this.category);
            }

            public void Error(string message, Exception exception)
            {
                Trace.WriteLine(message + ": " + exception, this.category);
            }
        }
    }
}

namespace Infragistics.Reports.Licensing
{
    using System.IO;
    using System.Reflection;

    public static class AssemblyExtensions
    {
        /// <summary>
        /// Loads the assembly of the given file name from the folder the given assembly was loaded
        /// from; null when there is no such file.
        /// </summary>
        public static Assembly GetAssemblyStoredUnderSameBasePath(this Assembly assembly, string fileName)
        {
            var directory = Path.GetDirectoryName(assembly.Location);
            if (string.IsNullOrEmpty(directory))
                return null;
            var path = Path.Combine(directory, fileName);
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }
}

namespace Infragistics.Reports.Expressions
{
    using System;
    using System.Collections.Generic;

    public abstract class Expression
    {
    }

    public class MemberAccessExpression : Expression
    {
        public Expression InnerExpression { get; set; }
        public IList<Expression> Members { get; set; }
    }

    public class FunctionCallExpression : Expression
    {
    }

    public enum ContextScope
    {
        DataSource,
        DataSourceRow,
        DataSourceRowSet
    }

    public class ContextExpression : Expression
    {
        public ContextScope Scope { get; set; }
    }

    public class IdentifierLiteral : Expression
    {
        public string Value { get; set; }
    }

    public class ParseError
    {
        public string Message { get; set; }
    }

    public class ParseResult
    {
        public ParseResult()
        {
            this.Errors = new List<ParseError>();
        }

        public IList<ParseError> Errors { get; private set; }
        public Expression Expression { get; set; }
    }

    /// <summary>The expression parser is part of the core this stand-in leaves out.</summary>
    public static class Parser
    {
        public static ParseResult ParseExpression(string expression, bool isExpression)
        {
            throw new NotSupportedException("Parsing report expressions needs the report core, which this stand-in leaves out.");
        }
    }

    /// <summary>A saved evaluation state a processor can go back to.</summary>
    public interface IControlProcessorContext
    {
    }
}

namespace Infragistics.Reports.Expressions.Evaluation
{
    using System;
    using System.Collections;

    public interface IReportDataSource : IEnumerable
    {
        Guid ReportDataSourceId { get; }
    }
}

namespace Infragistics.Reports.DataObjects { }
namespace Infragistics.Reports.Itemization { }
namespace Infragistics.Reports.Services.ServerSideProcessing { }
namespace Infragistics.Reports.Instance.Serialization { }
namespace Infragistics.Reports.Engine.Processing.Fragmenter { }
