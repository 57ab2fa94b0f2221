/*
 * Lays out one report section's child controls into a section instance, possibly over several
 * calls when there is not enough room. The constructor keeps only the children that overlap the
 * section's own area, sorts them by top, and caches their rectangles in a parallel array. Each
 * ProcessItem call runs one step: it first resumes children whose processors were left suspended,
 * then takes new children in top order, asking each child processor for an instance inside the
 * room left and growing the section when allowed. Suspended children and the host context saved
 * for each are kept by index for the next call, and Restart clears this state once a run has
 * finished.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Infragistics.Reports.Expressions;
using Infragistics.Reports.Instance;


using Rectangle = Infragistics.Reports.Primitives.Rectangle;
#endregion // Using Directives

namespace Infragistics.Reports.Engine
{
	internal class SectionProcessor : IReportItemProcessor
	{
		/// <summary>
		/// Slack used when testing for no remaining height and when padding step and control
		/// bounds.
		/// </summary>
		private const double Epsilon = 0.01;		// In pixels

		#region Construction

		public SectionProcessor(Infragistics.Reports.SectionBase section, IControlProcessorHost host)
		{
			DataContract.NotNull(section, "section");
			DataContract.NotNull(host, "host");

			_processorHost = host;
			_displacementManager = new DisplacementManagerForProcessing();

			_sectionDefinition = section;
			_sectionDefinitionRectangle = GetRectangle(_sectionDefinition);
			// Sorting by top matters because MoveToNextControlToProcess walks this array in order
			// and ends the step at the first control it cannot start.
			_sectionControlsToProcess =
				(from item in _sectionDefinition.Children.OfType<ReportItem>()
				 where InVisibleArea(item)
				 orderby GetTop(item)
				 select item).ToArray();
			// Parallel to _sectionControlsToProcess, so one index addresses both a control and its
			// definition rectangle.
			_sectionControlsRectangles = (from item in _sectionControlsToProcess select GetRectangle(item)).ToArray();
		}

		#endregion // Construction

		#region IReportItemProcessor interface implementation

		public IControlProcessorHost ProcessorHost
		{
			get
			{
				return _processorHost;
			}
		}

		public ReportItem ReportItemDefinition
		{
			get
			{
				return _sectionDefinition;
			}
		}

		public ProcessingStatus ProcessingStatus 
		{ 
			get
			{
				return _processingStatus;
			}
			private set
			{
				_processingStatus = value;
			}
		}
		
		/// <summary>
		/// Cancellation lives on the host, so cancelling here also stops any other processor
		/// sharing that host.
		/// </summary>
		public void Cancel()
		{
			_processorHost.Cancel();
		}
		
		public void Restart()
		{
			// A restart is refused while a step is suspended, because the suspended child
			// processors would be discarded mid-run.
			DataContract.Precondition(	() => ProcessingStatus == ProcessingStatus.NotProcessed || 
											  ProcessingStatus == ProcessingStatus.Completed, 
										SR.CannotRestartUnfinishedProccessingcursor );

			_lastProcessedControlIndex = _lastRestoredControlIndex = -1;
			_sectionControlsToRestore = null;
			_displacementManager = new DisplacementManagerForProcessing();
			_suspendedProcessors.Clear();
			ProcessingStatus = ProcessingStatus.NotProcessed;
		}
		
		public Infragistics.Reports.Instance.ReportItem ProcessItem(Rectangle boundaries)
		{
			try
			{
				InitializeCurrentProcessingStep(boundaries);

				// The loop stops on host cancellation or when no further control can be placed in
				// this step.
				while(!Canceled && MoveToNextControlToProcess())
				{
					AddCurrentControlInstance();
				}

				FinalizeCurrentProcessingStep();

				return _currentInstanceSection;
			}
			catch(InternalEngineException)
			{
				// Engine exceptions pass through unchanged, while any other failure is wrapped
				// with an error naming this section and kept as the inner exception.
				throw;
			}
			catch(Exception exception)
			{
				ReportItemProcessorEngineError error = new ReportItemProcessorEngineError( ReportItemDefinition, ErrorSeverity.Error );
				throw new InternalProcessorException( error.Message, exception );
			}
		}
		#endregion // IReportItemProcessor interface implementation

		#region Private control processor info class

		/// <summary>
		/// Pairs a child processor with the host context saved when it suspended; Context is null
		/// for a processor that has not yet been suspended.
		/// </summary>
		private class ProcessorInfo
		{
			#region Construction

			public ProcessorInfo(IReportItemProcessor processor, Expressions.IControlProcessorContext context)
			{
				Processor = processor;
				Context = context;
			}

			#endregion // Construction

			#region Properties

			public IReportItemProcessor Processor { get; private set; }
			public IControlProcessorContext Context { get; set; }
			#endregion // Properties
		}

		#endregion // Private control processor info class

		#region Factories

		/// <summary>
		/// Each factory maps one section type to this processor, so all five section kinds share
		/// the same layout logic.
		/// </summary>
		[ControlProcessorFactory(typeof(Infragistics.Reports.Section))]
		internal static IReportItemProcessor DetailSectionProcessorFactory(ReportItem item, IControlProcessorHost host)
		{
			return new SectionProcessor((Infragistics.Reports.Section)item, host);
		}

		[ControlProcessorFactory(typeof(Infragistics.Reports.ReportHeaderSection))]
		internal static IReportItemProcessor ReportHeaderSectionProcessorFactory(ReportItem item, IControlProcessorHost host)
		{
			return new SectionProcessor((Infragistics.Reports.ReportHeaderSection)item, host);
		}

		[ControlProcessorFactory(typeof(Infragistics.Reports.ReportFooterSection))]
		internal static IReportItemProcessor ReportFooterSectionProcessorFactory(ReportItem item, IControlProcessorHost host)
		{
			return new SectionProcessor((Infragistics.Reports.ReportFooterSection)item, host);
		}

		[ControlProcessorFactory(typeof(Infragistics.Reports.PageHeaderSection))]
		internal static IReportItemProcessor PageHeaderSectionProcessorFactory(ReportItem item, IControlProcessorHost host)
		{
			return new SectionProcessor((Infragistics.Reports.PageHeaderSection)item, host);
		}

		[ControlProcessorFactory(typeof(Infragistics.Reports.PageFooterSection))]
		internal static IReportItemProcessor PageFooterSectionProcessorFactory(ReportItem item, IControlProcessorHost host)
		{
			return new SectionProcessor((Infragistics.Reports.PageFooterSection)item, host);
		}

		#endregion // Factories

		#region Utility methods

		private static double GetLeft(Infragistics.Reports.ReportItem controlDefinition)
		{
			return controlDefinition.DefinitionRect.Left;
		}

		private static double GetRight(Infragistics.Reports.ReportItem controlDefinition)
		{
			return controlDefinition.DefinitionRect.Right;
		}

		private static double GetTop(Infragistics.Reports.ReportItem controlDefinition)
		{
			return controlDefinition.DefinitionRect.Top;
		}

		private static double GetBottom(Infragistics.Reports.ReportItem controlDefinition)
		{
			return controlDefinition.DefinitionRect.Bottom;
		}

		private static Infragistics.Reports.Primitives.Rectangle GetRectangle(Infragistics.Reports.Instance.ReportItem controlInstance)
		{
			return new Infragistics.Reports.Primitives.Rectangle
			{
				Left = GetLeft(controlInstance),
				Top = GetTop(controlInstance),
				Right = GetRight(controlInstance),
				Bottom = GetBottom(controlInstance)
			};
		}

		private static double GetLeft(Infragistics.Reports.Instance.ReportItem controlInstance)
		{
			return controlInstance.PositionXInPx;
		}

		private static double GetRight(Infragistics.Reports.Instance.ReportItem controlInstance)
		{
			return controlInstance.PositionXInPx + controlInstance.WidthInPx;
		}

		private static double GetTop(Infragistics.Reports.Instance.ReportItem controlInstance)
		{
			return controlInstance.PositionYInPx;
		}

		private static double GetBottom(Infragistics.Reports.Instance.ReportItem controlInstance)
		{
			return controlInstance.PositionYInPx + controlInstance.HeightInPx;
		}

		/// <summary>
		/// A table, or a label that can grow, means the section's final size must be measured after
		/// layout.
		/// </summary>
		private static bool MeasuringRequiered(Infragistics.Reports.ReportItem item)
		{
			Label label = item as Label;
			Table table = item as Table;

			return table != null || (label != null && label.CanGrow);
		}

		#endregion // Utility methods

		#region Private methods

		private void InitializeCurrentProcessingStep(Rectangle boundaries)
		{
			DataContract.NotNull(boundaries, "boundaries");

			// Snapshot of the host context at step start; BackupProcessorContext restores it after
			// each child so every child starts from the same state.
			_processorContext = _processorHost.BackupContext(null);
			
			// A section that cannot grow keeps its designed height. For example, with 500 px
			// offered and a definition height of 80 px, the step is 80 px tall.
			_currentStepBoundaries = _sectionDefinition.CanGrow ? boundaries :
				new Rectangle { Left = boundaries.Left, Width = boundaries.Width, Top = boundaries.Top, Height = _sectionDefinition.Height.InPixels };
			
			// The controls left suspended by the previous step are resumed before any new control
			// is started.
			_sectionControlsToRestore = (from key in _suspendedProcessors.Keys select key).ToArray();
			_lastRestoredControlIndex = -1;

			// The starting height subtracts what the displacement manager has already consumed in
			// earlier steps, and Continuation is set when the previous step ended suspended.
			_currentInstanceSection = new Infragistics.Reports.Instance.Section(_sectionDefinition)
			{
				Background = _processorHost.GetAlphaBlendedColor(_sectionDefinition.Background),
				PositionXInPx = _currentStepBoundaries.Left,
				PositionYInPx = _currentStepBoundaries.Top,
				WidthInPx = _currentStepBoundaries.Width,
				HeightInPx = _sectionDefinitionRectangle.Height - _displacementManager.AccumulatedDefinitionProgress,
				HeaderAndFooter = !(_sectionDefinition is PageSection) && !(_sectionDefinition is ReportHeaderSection) && !(_sectionDefinition is ReportFooterSection),
				Continuation = _processingStatus == ProcessingStatus.Suspended
			};
			

			_processorHost.ResolveBindings( _currentInstanceSection );

			_displacementManager.NotifyNewInstanceToProcess(_currentInstanceSection);
		}

		private void FinalizeCurrentProcessingStep()
		{
			// A step is complete when it was cancelled, when the section is hidden, or when
			// nothing is suspended and the last sorted control has been taken. Otherwise the
			// section is marked as split and will continue on the next call.
			ProcessingStatus = Canceled || !_currentInstanceSection.Visible ||
							   (_suspendedProcessors.Count <= 0 && _lastProcessedControlIndex >= _sectionControlsToProcess.Length - 1)
								? ProcessingStatus.Completed
								: ProcessingStatus.Suspended;

			_currentInstanceSection.SplittedItem = ProcessingStatus == ProcessingStatus.Suspended;

			_displacementManager.AdjustContainerHeight();
		}

		/// <summary>
		/// This is an overlap test against the section's own area. An item with Left −20 and Right
		/// 0 is kept, because Right &gt;= 0 is inclusive.
		/// </summary>
		private bool InVisibleArea(Infragistics.Reports.ReportItem item)
		{
			return
				item.DefinitionRect.Right >= 0 &&
				item.DefinitionRect.Left < _sectionDefinitionRectangle.Width &&
				item.DefinitionRect.Bottom >= 0 &&
				item.DefinitionRect.Top < _sectionDefinitionRectangle.Height;
		}

		private bool MoveToNextControlToProcess()
		{
			// Hidden sections lay out nothing, except page sections, which are processed even when
			// not visible.
			if (!_currentInstanceSection.Visible && !(_sectionDefinition is Infragistics.Reports.PageSection))
			{
				return false;
			}

			// This is true while suspended indices remain to resume. With a restore list of [2,
			// 5], the first call resumes control 2, the next resumes control 5, and the call after
			// that moves on to _lastProcessedControlIndex + 1.
			bool continuation = _sectionControlsToRestore.Length > 0 &&
								0 <= _lastRestoredControlIndex + 1 &&
								_lastRestoredControlIndex + 1 < _sectionControlsToRestore.Length;

			int nextRestoredControlIndex = continuation ? _lastRestoredControlIndex + 1 : _lastRestoredControlIndex;
			int nextControlIndex = continuation ? _lastProcessedControlIndex : _lastProcessedControlIndex + 1;
			int currentControlIndex = continuation ? _sectionControlsToRestore[nextRestoredControlIndex] : nextControlIndex;

			if (_sectionControlsToProcess.Length <= 0 ||
				currentControlIndex < 0 || currentControlIndex >= _sectionControlsToProcess.Length)
			{
				return false;
			}

			Infragistics.Reports.ReportItem currentControlDefinition = _sectionControlsToProcess[currentControlIndex];
			Rectangle currentControlRectangle = _sectionControlsRectangles[currentControlIndex];
			var currentControlBoundaries = GetControlBoundaries(currentControlIndex, continuation);

			// The step ends when controls are already placed and the room left is under Epsilon.
			// It also ends when a control would start below the lowest bottom of any
			// still-suspended control, so that control waits for a later step.
			if ((_currentInstanceSection.Items.Any() && currentControlBoundaries.Height < Epsilon) ||
				_suspendedProcessors.Any() && (currentControlRectangle.Top > _suspendedProcessors.Keys.Min(i => _sectionControlsRectangles[i].Bottom)))
			{
				return false;
			}

			// A suspended processor is reused with its saved context; otherwise a fresh processor
			// is obtained from the host.
			ProcessorInfo info = continuation ? _suspendedProcessors[currentControlIndex] : new ProcessorInfo( _processorHost.GetProcessorFor( currentControlDefinition ), null );
			RestoreProcessorContext( info );
			Infragistics.Reports.Instance.ReportItem controlInstance = info.Processor.ProcessItem( currentControlBoundaries );
			BackupProcessorContext( info );

			// When there is no instance, the indices are left unchanged, so the same control is
			// tried again on the next step.
			if(controlInstance == null)
			{
				return false;
			}

			_lastRestoredControlIndex = nextRestoredControlIndex;
			_lastProcessedControlIndex = nextControlIndex;
			_currentControlIndex = currentControlIndex;
			_currentControlProcessorInfo = info;
			_currentControlDefinition = currentControlDefinition;
			_currentControlInstance = controlInstance;
			_currentControlInstanceRectangle = GetRectangle(_currentControlInstance);

			return true;
		}

		private void RestoreProcessorContext( ProcessorInfo processorInfo )
		{
			if ( processorInfo.Context != null )
				_processorHost.RestoreContext( processorInfo.Context );
		}

		/// <summary>
		/// The child's context is saved only when it suspends, so it can be resumed later. The
		/// section's own context is always put back afterwards.
		/// </summary>
		private void BackupProcessorContext( ProcessorInfo processorInfo )
		{
			if ( processorInfo.Processor.ProcessingStatus == Engine.ProcessingStatus.Suspended )
				processorInfo.Context = _processorHost.BackupContext( _processorContext );
			_processorHost.RestoreContext( _processorContext );
		}

		private bool Canceled
		{
			get
			{
				return _processorHost.IsCanceled;
			}
		}

		private void AddCurrentControlInstance()
		{
			// The Z index comes from the control's position among all of the definition's
			// children, not from the filtered, sorted array.
			_currentControlInstance.ZIndex = GetOriginalControlZIndex(_currentControlDefinition);

			if ( _currentControlInstance.Visible )
			{
				_currentInstanceSection.Items.Add( _currentControlInstance );
				_currentInstanceSection.MeasuringRequired |= MeasuringRequiered( _currentControlDefinition );
			}
			_currentInstanceSection.HeightInPx = Math.Max(_currentInstanceSection.HeightInPx, _currentControlInstance.InstanceRect.Bottom);


			// A growable section stretches to fit. With a step height of 100 px and a control
			// bottom of 130 px, the step grows by 30.01 px to 130.01 px.
			if(_sectionDefinition.CanGrow && _currentControlInstanceRectangle.Bottom > _currentStepBoundaries.Height)
			{
				_currentStepBoundaries.ResizeBy(0, _currentControlInstanceRectangle.Bottom - _currentStepBoundaries.Height + Epsilon);
			}

			switch(_currentControlProcessorInfo.Processor.ProcessingStatus)
			{
				case ProcessingStatus.Completed:
				{
					if(_suspendedProcessors.ContainsKey(_currentControlIndex))
					{
						_suspendedProcessors.Remove(_currentControlIndex);
					}

					break;
				}
				case ProcessingStatus.Suspended:
				{
					// A suspended control is kept for resumption if the section can grow or the
					// control still fits. In a fixed-height section that overflows, it is not
					// stored and is no longer marked as split.
					if (_sectionDefinition.CanGrow || _currentControlInstanceRectangle.Bottom <= _currentStepBoundaries.Height)
					{
						_suspendedProcessors[_currentControlIndex] = _currentControlProcessorInfo;
					}
					else
					{
						_currentControlInstance.SplittedItem = false;
					}
					break;
				}
			}

			_currentInstanceSection.RequiresPostProcessing |= _currentControlInstance.RequiresPostProcessing;

			// Only visible controls push down the controls that follow them, through the
			// displacement manager.
			if (_currentControlInstance.Visible)
				_displacementManager.NotifyControlMeasures(_currentControlInstance);
		}

		/// <summary>
		/// The bottom is the step height plus Epsilon, measured from the section's own top, because
		/// control positions are relative to the section. The top comes from the displacement
		/// caused by controls placed earlier.
		/// </summary>
		private Primitives.Rectangle GetControlBoundaries(int currentControlIndex, bool continuation)
		{
			return new Primitives.Rectangle
		            {
		            	Left = _sectionControlsRectangles[currentControlIndex].Left,
		            	Right = _currentStepBoundaries.Right,
						Top = _displacementManager.ComputeControlTop( _sectionControlsToProcess[currentControlIndex], continuation ),
						Bottom = _currentStepBoundaries.Height + Epsilon
		            };
		}

		private int GetOriginalControlZIndex(Infragistics.Reports.ReportItem controlDefinition)
		{
			// FirstOrDefault yields 0 when the control is not among the children.
			return _sectionDefinition.Children.OfType<ReportItem>().Select((control, index) => control == controlDefinition ? index : -1).FirstOrDefault(i => i >= 0);
		}

		#region ContentWidth

		/// <summary>
		/// The usable width is the design surface width if it is set, otherwise the oriented page
		/// width, minus the margins clamped at zero. For example, 800 − 50 − 50 = 700.
		/// </summary>
		private double ContentWidth
		{
			get
			{
				IControlModelManager modelManager = (IControlModelManager) _processorHost;

				var left = modelManager.ReportModel.ReportDefinition.Margin != null ? Math.Max(0, modelManager.ReportModel.ReportDefinition.Margin.Left.InPixels) : 0;
				var right = modelManager.ReportModel.ReportDefinition.Margin != null ? Math.Max(0, modelManager.ReportModel.ReportDefinition.Margin.Right.InPixels) : 0;

				var width = modelManager.ReportModel.ReportDefinition.DesignTimeSettings != null
							    ? modelManager.ReportModel.ReportDefinition.DesignTimeSettings.DesignSurfaceWidth.InPixels
							    : modelManager.ReportModel.ReportDefinition.PageSettings.OrientedWidth.InPixels;

				return width - left - right;
			}
		}

		#endregion // ContentWidth

		#region Rect

		private Rectangle GetRectangle(ReportItem controlDefinition)
		{
			// A section spans from its left edge to the content width instead of using its own
			// definition width.
			if (controlDefinition is SectionBase)
			{
				SectionBase sectionBase = (SectionBase) controlDefinition;

				return new Rectangle
				{
					Left = GetLeft(sectionBase),
					Top = GetTop(sectionBase),
					Right = ContentWidth,
					Bottom = GetBottom(sectionBase)
				};
			}

			return new Rectangle
			{
				Left = GetLeft(controlDefinition),
				Top = GetTop(controlDefinition),
				Right = GetRight(controlDefinition),
				Bottom = GetBottom(controlDefinition)
			};
		}

		#endregion // Rect

		#endregion // Private methods

		#region Private fields	

		/// <summary>
		/// Index into _sectionControlsToProcess of the last control that was started fresh. A value
		/// of −1 means none has been started yet.
		/// </summary>
		private int _lastProcessedControlIndex = -1;
		/// <summary>
		/// Index into _sectionControlsToRestore of the last suspended control that was resumed in
		/// this step.
		/// </summary>
		private int _lastRestoredControlIndex = -1;
		#endregion // Private fields	

		#region Fields

		private readonly IControlProcessorHost _processorHost;
		private readonly Infragistics.Reports.SectionBase _sectionDefinition;

		private readonly Rectangle _sectionDefinitionRectangle;

		private readonly ReportItem[] _sectionControlsToProcess;
		private readonly Rectangle[] _sectionControlsRectangles;

		/// <summary>
		/// Keyed by index into _sectionControlsToProcess. It holds child processors that ended a
		/// step suspended.
		/// </summary>
		private readonly Dictionary<int, ProcessorInfo> _suspendedProcessors = new Dictionary<int, ProcessorInfo>();

		
		/// <summary>
		/// Tracks how earlier controls shift later ones. It is replaced on Restart so that no
		/// progress from an earlier run is carried over.
		/// </summary>
		private DisplacementManagerForProcessing _displacementManager;

		private IControlProcessorContext _processorContext;
		private ProcessingStatus _processingStatus;

		private Rectangle _currentStepBoundaries;

		private Infragistics.Reports.Instance.Section _currentInstanceSection;

		/// <summary>
		/// A per-step snapshot of the keys in _suspendedProcessors, taken when the step starts.
		/// </summary>
		private int[] _sectionControlsToRestore;
		private int _currentControlIndex;
		private Infragistics.Reports.ReportItem _currentControlDefinition;
		private Rectangle _currentControlInstanceRectangle;
		private ProcessorInfo _currentControlProcessorInfo;
		private Infragistics.Reports.Instance.ReportItem _currentControlInstance;

		#endregion // Fields
	}
}
