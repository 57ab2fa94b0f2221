/*
 * Validates a section by joining its own errors, from the base validator, with the errors of
 * validators obtained from the host for each of its report item children.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

#endregion // Using Directives

namespace Infragistics.Reports.Engine
{
	class SectionValidator : DefaultControlValidator
	{
		#region Construction

		internal SectionValidator( SectionBase section, IControlValidatorHost host )
			: base( section, host )
		{
			// Select is deferred, so host.GetValidatorFor runs again every time ControlValidators
			// is enumerated, which happens once per Validate call.
			ControlValidators = section.Children.OfType<ReportItem>().Select( host.GetValidatorFor );
		}

		#endregion // Construction

		#region IControlValidator interface implementation

		/// <summary>
		/// The section's own errors come first, followed by each child's errors in child order.
		/// </summary>
		public override IEnumerable<EngineError> Validate()
		{
			List<EngineError> errors = new List<EngineError>();
			errors.AddRange( base.Validate() );
			errors.AddRange( from validator in ControlValidators
							 from error in validator.Validate()
							 select error );
			return errors;
		}

		#endregion // IControlValidator interface implementation

		#region Factories

		/// <summary>
		/// Each factory maps one section type to this validator.
		/// </summary>
		[ControlValidatorFactory( typeof( Section ) )]
		internal static IReportItemValidator SectionValidatorFactory( ReportItem item, IControlValidatorHost host )
		{
			return new SectionValidator( (Section) item, host );
		}

		[ControlValidatorFactory( typeof( PageHeaderSection ) )]
		internal static IReportItemValidator PageHeaderSectionValidatorFactory( ReportItem item, IControlValidatorHost host )
		{
			return new SectionValidator( (PageHeaderSection) item, host );
		}

		[ControlValidatorFactory( typeof( PageFooterSection ) )]
		internal static IReportItemValidator PageFooterSectionValidatorFactory( ReportItem item, IControlValidatorHost host )
		{
			return new SectionValidator( (PageFooterSection) item, host );
		}

		[ControlValidatorFactory( typeof( ReportHeaderSection ) )]
		internal static IReportItemValidator ReportHeaderSectionValidatorFactory( ReportItem item, IControlValidatorHost host )
		{
			return new SectionValidator( (ReportHeaderSection) item, host );
		}

		[ControlValidatorFactory( typeof( ReportFooterSection ) )]
		internal static IReportItemValidator ReportFooterSectionValidatorFactory( ReportItem item, IControlValidatorHost host )
		{
			return new SectionValidator( (ReportFooterSection) item, host );
		}

		#endregion // Factories

		#region Properties

		private IEnumerable<IReportItemValidator> ControlValidators { get; set; }

		#endregion // Properties
	}
}
