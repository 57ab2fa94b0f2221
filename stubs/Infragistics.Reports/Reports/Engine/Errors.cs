// Stand-in for the Infragistics report core (engine errors and exceptions), written from this
// project's calls. Not the vendor's code.
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.Serialization;

    public enum ErrorSeverity
    {
        Error,
        Application,
        Medium,
        Unrecoverable
    }

    /// <summary>An error the engine reports, with a readable message.</summary>
    public class EngineError
    {
        public EngineError(string message, ErrorSeverity severity = ErrorSeverity.Error)
        {
            this.Message = message;
            this.Severity = severity;
        }

        public string Message { get; private set; }
        public ErrorSeverity Severity { get; private set; }

        protected static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }

    public class BindingEngineError : EngineError
    {
        public BindingEngineError(string message) : base(message) { }
    }

    public class ParseExpressionEngineError : EngineError
    {
        public ParseExpressionEngineError(string expression, string message, ReportItem item, ErrorSeverity severity)
            : base(Format("Expression '{0}' of '{1}': {2}", expression, item == null ? null : item.Name, message), severity) { }
    }

    public class ReportItemProcessorEngineError : EngineError
    {
        public ReportItemProcessorEngineError(ReportItem item, ErrorSeverity severity = ErrorSeverity.Error)
            : base(SR.ReportItemProcessorErrorMsg(item == null ? null : item.Name), severity) { }
    }

    public class ExporterEngineError : EngineError
    {
        public ExporterEngineError(Exception exception, ErrorSeverity severity = ErrorSeverity.Error)
            : base(SR.ExporterErrorMsg + " " + exception.Message, severity) { }
    }

    public class CannotReadReportEngineError : EngineError
    {
        public CannotReadReportEngineError(string message) : base(message) { }
        public CannotReadReportEngineError(Uri uri, string message) : base(Format("{0}: {1}", uri, message)) { }
    }

    public class ReportDefinitionNotFoundEngineError : EngineError
    {
        public ReportDefinitionNotFoundEngineError(Uri uri) : base(Format("The report definition '{0}' was not found.", uri)) { }
    }

    public class DataEngineError : EngineError
    {
        public DataEngineError(string dataSource, Exception exception, ErrorSeverity severity)
            : base(Format("Data source '{0}': {1}", dataSource, exception == null ? null : exception.Message), severity) { }
    }

    public class DataSourceNotFoundEngineError : EngineError
    {
        public DataSourceNotFoundEngineError(string dataSource, string parameter, ErrorSeverity severity)
            : base(Format("Data source '{0}' of parameter '{1}' was not found.", dataSource, parameter), severity) { }
    }

    public class RecursiveParameterDefinitionEngineError : EngineError
    {
        public RecursiveParameterDefinitionEngineError(string parameter, string dataSource)
            : base(Format("Parameter '{0}' and data source '{1}' depend on each other.", parameter, dataSource)) { }
    }

    public class InvalidParameterValueMember : EngineError
    {
        public InvalidParameterValueMember(string parameter, string dataSource)
            : base(Format("Parameter '{0}' names no value member of data source '{1}'.", parameter, dataSource)) { }
    }

    public class InvalidParameterLabelMember : EngineError
    {
        public InvalidParameterLabelMember(string parameter, string dataSource)
            : base(Format("Parameter '{0}' names no label member of data source '{1}'.", parameter, dataSource)) { }
    }

    [Serializable]
    public class EngineException : Exception
    {
        private readonly List<EngineError> errors = new List<EngineError>();

        public EngineException() { }
        public EngineException(string message) : base(message) { }
        public EngineException(string message, Exception inner) : base(message, inner) { }
        protected EngineException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public IEnumerable<EngineError> Errors { get { return this.errors; } }

        public void AddError(EngineError error)
        {
            this.errors.Add(error);
        }
    }

    [Serializable]
    public class InternalEngineException : EngineException
    {
        public InternalEngineException() { }
        public InternalEngineException(string message) : base(message) { }
        public InternalEngineException(string message, Exception inner) : base(message, inner) { }
        protected InternalEngineException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InternalProcessorException : InternalEngineException
    {
        public InternalProcessorException(string message, Exception inner) : base(message, inner) { }
        protected InternalProcessorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EngineDataException : InternalEngineException
    {
        public EngineDataException(string message) : base(message) { }
        public EngineDataException(string message, Exception inner) : base(message, inner) { }
        public EngineDataException(string message, EngineError error) : base(message) { this.AddError(error); }
        protected EngineDataException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
