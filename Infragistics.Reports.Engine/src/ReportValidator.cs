/*
 * Validates a report by combining the base control checks with the checks of each of its sections.
 * Separately, it validates parameters whose valid values come from a data source. Section
 * validators are obtained lazily from the host. The evaluation context used by the recursion check
 * is read from the host through IServiceModelFacade. Errors are collected into lists and returned.
 */
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Infragistics.Reports.Expressions;
    using System.Windows;

    internal class ReportValidator : DefaultControlValidator
    {
        internal ReportValidator(Report report, IControlValidatorHost host) : base(report, host)
        {
            this.Report = report;
            this.Context = ( (IServiceModelFacade) host).EvaluationContext;
            // Select is deferred, so the host is asked for section validators again each time
            // ContentValidators is enumerated.
            this.ContentValidators = this.Report.Sections.Select( host.GetValidatorFor );
        }

        public IEnumerable<EngineError> ValidateParameters()
        {
            var errorCollection = new List<EngineError>();
            // Only parameters with a non-empty data source name in their valid values are checked;
            // all others add no errors.
            foreach( Parameter parameter in this.Report.Parameters.Where( parameter => parameter.ValidValues != null
                && parameter.ValidValues.DataSourceReference != null && !string.IsNullOrEmpty( parameter.ValidValues.DataSourceReference.DataSourceName ) ) )
            {
                ParameterDataSourceReference dataSourceSettings = parameter.ValidValues.DataSourceReference;

                if( string.IsNullOrEmpty( dataSourceSettings.ValueMember ) )
                {
                    // The checks are independent, so one parameter can add up to three errors: a
                    // missing value member, a missing label member and an unknown data source.
                    errorCollection.Add( ( new InvalidParameterValueMember( parameter.Name, dataSourceSettings.DataSourceName ) ) );
                }

                if( string.IsNullOrEmpty( dataSourceSettings.LabelMember ) )
                {
                    errorCollection.Add( ( new InvalidParameterLabelMember( parameter.Name, dataSourceSettings.DataSourceName ) ) );
                }

                // Names match ignoring case, so "Orders" finds "orders", and the first match wins
                // if names repeat.
                DataSource dataSource = this.Report.DataSources.FirstOrDefault( ( ds ) => ds.Name.Equals( dataSourceSettings.DataSourceName, StringComparison.OrdinalIgnoreCase ) );

                if( dataSource == null )
                {
                    errorCollection.Add( new DataSourceNotFoundEngineError( dataSourceSettings.DataSourceName, parameter.Name, ErrorSeverity.Application ) );
                }
                else
                {
                    // The recursion check runs only when the data source exists.
                    bool causesRecursion = Utilities.CheckIfDataSourceCausesRecursion( parameter.Name, this.Context, this.Report.Parameters, this.Report.DataSources, dataSource.Name );

                    if( causesRecursion )
                    {
                        errorCollection.Add( new RecursiveParameterDefinitionEngineError( parameter.Name, dataSource.Name ) );
                    }
                }
            }

            return errorCollection;
        }

        public override IEnumerable<EngineError> Validate()
        {
            List<EngineError> errors = new List<EngineError>();
            // Base errors come first, followed by section errors in section order.
            errors.AddRange( base.Validate() );

            errors.AddRange( this.ContentValidators.SelectMany( validator => validator.Validate() ) );

            return errors;
        }

        [ControlValidatorFactoryAttribute(typeof(Report))]
        internal static IReportItemValidator ReportValidatorFactory(ReportItem item, IControlValidatorHost host)
        {
            return new ReportValidator((Report)item, host);
        }

        private Report Report
        {
            get;
            set;
        }

        private IEvaluationContext Context
        {
            get;
            set;
        }

        private IEnumerable<IReportItemValidator> ContentValidators
        {
            get;
            set;
        }
    }
}
