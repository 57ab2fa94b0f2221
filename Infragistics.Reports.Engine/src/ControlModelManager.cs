/*
 * Maps each report item's exact runtime type to factories that build its validator, processor,
 * measurer and paginator, and passes itself to those objects as their host. A factory comes from
 * an explicit Register call or, on first request, from the control model resolver, and is then
 * cached per type. If resolution fails, validators, measurers and paginators fall back to default
 * implementations, while processors throw. The rest forwards data-context, step, cancellation,
 * binding and fragment calls to services exposed by the base facade. It also keeps its own stack
 * of pagination steps, which callers open and close in pairs, and parses binding and data-context
 * expressions into engine errors.
 */
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using Resources = Infragistics.Reports.SR;
    using Binding = Infragistics.Reports.Binding;
    using Infragistics.Reports.Expressions;


    /// <summary>
    /// Exported as the engine service for IControlModelManager, so a single instance serves as the
    /// host argument for every validator, processor, measurer and paginator it creates.
    /// </summary>
    [EngineService(typeof(IControlModelManager))]
    internal class ControlModelManager : ServiceModelFacade<IControlModelManager>, IControlModelManager
    {
        #region Members

        /// <summary>
        /// Keyed by the item's exact runtime type, so a derived item type does not reuse the
        /// factory cached for its base type.
        /// </summary>
        private readonly IDictionary<Type, Func<ReportItem, IControlValidatorHost, IReportItemValidator>> validatorFactories = new Dictionary<Type, Func<ReportItem, IControlValidatorHost, IReportItemValidator>>();
        private readonly IDictionary<Type, Func<ReportItem, IControlProcessorHost, IReportItemProcessor>> processorFactories = new Dictionary<Type, Func<ReportItem, IControlProcessorHost, IReportItemProcessor>>();
        private readonly IDictionary<Type, Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer>> measurerFactories = new Dictionary<Type, Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer>>();
        private readonly IDictionary<Type, Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator>> paginatorFactories = new Dictionary<Type, Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator>>();
        /// <summary>
        /// Holds one entry per open pagination scope, outermost first, and the last entry is the
        /// current step within the innermost scope.
        /// </summary>
        private readonly IList<int> paginationStep = new List<int>();
        #endregion //Members


        [ImportingConstructor]
        internal ControlModelManager(IServiceModelManager serviceModel)
            : base(serviceModel)
        {
        }


       #region IControlProcessorHost

        /// <summary>
        /// Replaces any factory already stored for the type, including one that an earlier lookup
        /// cached from the resolver.
        /// </summary>
        public void Register(Type controlType, Func<ReportItem, IControlValidatorHost, IReportItemValidator> validatorFactory)
        {
            this.validatorFactories[controlType] = validatorFactory;
        }
        #endregion IControlProcessorHost

        #region IReportItemValidatorHost
        public void Register(Type controlType, Func<ReportItem, IControlProcessorHost, IReportItemProcessor> processorFactory)
        {
            this.processorFactories[controlType] = processorFactory;
        }

        public void Register(Type controlType, Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer> measurerFactory)
        {
            this.measurerFactories[controlType] = measurerFactory;
        }
        public void Register(Type controlType, Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator> paginatorFactory)
        {
            this.paginatorFactories[controlType] = paginatorFactory;
        }

        /// <summary>
        /// On the first request for a type the resolver is asked for a factory and the result is
        /// cached, so later requests for that type skip the resolver; each call then runs the
        /// cached factory with this manager as host.
        /// </summary>
        public IReportItemValidator GetValidator(ReportItem reportItem)
        {
            DataContract.NotNull(reportItem, "reportItem");
            var type = reportItem.GetType();
            // The existence check, the resolution and the insert happen under one lock, so
            // concurrent first requests for a type store only one factory.
            lock (this.validatorFactories)
            {
                if (!this.validatorFactories.ContainsKey(type))
                {
                    Func<ReportItem, IControlValidatorHost, IReportItemValidator> factory;
                    if (!this.ControlResolver.Resolve(type, out factory))
                    {
                        // A type with no resolvable validator is cached with the default
                        // validator, so a resolver factory that appears later is not picked up
                        // unless Register replaces it.
                        factory = (item, controlModel) => new DefaultControlValidator(item, controlModel);
                    }
                    this.validatorFactories[type] = factory;
                }
            }
            return this.validatorFactories[type](reportItem, this);
        }

        public IReportItemProcessor GetProcessor(ReportItem reportItem)
        {
            DataContract.NotNull(reportItem, "reportItem");
            var type = reportItem.GetType();
            lock (this.processorFactories)
            {
                if (!this.processorFactories.ContainsKey(type))
                {
                    Func<ReportItem, IControlProcessorHost, IReportItemProcessor> factory;
                    if (!this.ControlResolver.Resolve(type, out factory))
                    {
                        // Processors have no default: an unresolved type throws, nothing is
                        // cached, and the next request asks the resolver again.
                        throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Unavailable Control Processor Factory for: [{0}]", type));
                    }
                    this.processorFactories[type] = factory;
                }
            }
            return this.processorFactories[type](reportItem, this);
        }

        public IReportItemMeasurer GetMeasurer(Instance.ReportItem reportItem)
        {
            DataContract.NotNull(reportItem, "reportItem");
            var type = reportItem.GetType();
            lock (this.measurerFactories)
            {
                if (!this.measurerFactories.ContainsKey(type))
                {
                    Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer> factory;
                    if (!this.ControlResolver.Resolve(type, out factory))
                    {
                        factory = (item, controlModel) => new DefaultControlMeasurer(item, controlModel);
                    }
                    this.measurerFactories[type] = factory;
                }
            }
            return this.measurerFactories[type](reportItem, this);
        }

        public IReportItemPaginator GetPaginator(Instance.ReportItem reportItem)
        {
            DataContract.NotNull(reportItem, "reportItem");
            var type = reportItem.GetType();
            lock (this.paginatorFactories)
            {
                if (!this.paginatorFactories.ContainsKey(type))
                {
                    Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator> factory;
                    if (!this.ControlResolver.Resolve(type, out factory))
                    {
                        factory = (item, controlModel) => new DefaultControlPaginator(item, controlModel);
                    }
                    this.paginatorFactories[type] = factory;
                }
            }
            return this.paginatorFactories[type](reportItem, this);
        }

        public IReportItemValidator GetValidatorFor(ReportItem reportItem)
        {
            return GetValidator(reportItem);
        }

        /// <summary>
        /// Validates the bindings defined on a given repot item object.
        /// </summary>
        /// <param name="item">The report item object to validate the bindings on.</param>
        /// <returns>A colletion of <see cref="EngineError"/> obejcts describing the errors if any.</returns>
        public IEnumerable<EngineError> ValidateBindings(ReportItem item)
        {
            // Every binding is parsed even after earlier ones fail, so one call returns the parse
            // errors of all bindings, each with Error severity.
            var errors = new List<EngineError>();

            foreach (var binding in item.Bindings)
            {
                // The parse result is stored on the binding below even when it holds errors.
                var parseResult = Parser.ParseExpression(binding.Source, true);
                errors.AddRange(parseResult.Errors.Select(error => new ParseExpressionEngineError(binding.Source, error.Message, item, ErrorSeverity.Error)));
                
                // update the binding's expression cache so we don't have to parse it at run-time.
                Binding.SetExpression(binding, parseResult);
            }
            return errors;
        }

        /// <summary>
        /// Validates the given expression.
        /// </summary>
        /// <param name="item">The report item object which holds the expression to be validated.</param>
        /// <param name="expression">The expression to be validated.</param>
        /// <param name="forDataContext">True to also check that the expression is a valid data context.</param>
        /// <returns>A colletion of <see cref="EngineError"/> obejcts describing the errors if any.</returns>
        public IEnumerable<EngineError> ValidateExpression(ReportItem item, string expression, bool forDataContext)
        {
            DataContract.NotNull(expression, "expression");
            var parseResult = Parser.ParseExpression(expression, true);

            // The parse errors are always returned; the data-context checks below only add to
            // them.
            var errorList = parseResult.Errors
                .Select(error => new ParseExpressionEngineError(expression, error.Message, item, ErrorSeverity.Error))
                .Cast<EngineError>()
                .ToList();

            if (forDataContext)
            {
                // The parsed expression is taken apart as a member access: inner_left is its
                // context part and inner_right is the first accessed member, when that member is
                // an identifier.
                var inner = parseResult.Expression as MemberAccessExpression;
                var outer = parseResult.Expression as FunctionCallExpression;
                var inner_left = inner != null ? inner.InnerExpression as ContextExpression : null;
                var inner_right = inner != null ? inner.Members.FirstOrDefault() as IdentifierLiteral : null;

                // For items placed directly under the report, only a member access on the
                // DataSource scope is accepted; anything else adds one error and returns at once,
                // skipping the checks below.
                if (item.Parent is Report)
                {
                    if (inner == null
                        || inner_left == null
                        || inner_left.Scope != ContextScope.DataSource)
                    {
                        errorList.Add(new ParseExpressionEngineError(expression, Resources.InvalidDataContexErrorMsg(expression), item, ErrorSeverity.Error));
                        return errorList;
                    }
                }

                // An expression that is neither a member access nor a function call cannot serve
                // as a data context.
                if (outer == null && inner == null)
                {
                    errorList.Add(new ParseExpressionEngineError(expression, Resources.InvalidDataContexErrorMsg(expression), item, ErrorSeverity.Error));
                }
                else
                {
                    if (inner != null && inner_left != null)
                    {
                        // Row and row-set scopes are rejected as data contexts, and the method
                        // returns without the data-source name check.
                        if (inner_left.Scope == ContextScope.DataSourceRow || inner_left.Scope == ContextScope.DataSourceRowSet)
                        {
                            errorList.Add(new ParseExpressionEngineError(expression, Resources.InvalidDataContexErrorMsg(expression), item, ErrorSeverity.Error));
                            return errorList;
                        }
                    }

                    // With the DataSource scope, the named member must match a data source of the
                    // report model; for example, if the first member is Orders and no data source
                    // has that name, the error cites Orders.
                    if (inner != null && inner_left != null && inner_left.Scope == ContextScope.DataSource && inner_right != null
                        && ReportModel.GetDataSourceByName(inner_right.Value) == null)
                    {
                        errorList.Add(new ParseExpressionEngineError(expression, Resources.InvalidDataSourceReferenceErrorMsg(inner_right.Value, item), item, ErrorSeverity.Error));
                    }
                }
            }

            return errorList;
        }

        public IReportItemProcessor GetProcessorFor(ReportItem reportItem)
        {
            // The processor is resolved first and then wrapped, if its type requires a data store.
            return this.CheckForDataStorageProxy(this.GetProcessor(reportItem), this.SerializedDataManager);
        }


        /// <summary>
        /// Fetches the resolver service on first use and keeps it in ControlModelResolver for later
        /// calls.
        /// </summary>
        private IControlModelResolver ControlResolver
        {
            get
            {
                var result = this.ControlModelResolver ?? this.GetService<IControlModelResolver>();
                this.ControlModelResolver = result;
                return result;
            }
        }

        /// <summary>
        /// The goal here is to determine if a given processors needs to have its data verified and possibly loaded if not available.
        /// Data that does not declared a requirements specification is assumed to need no data verification.
        /// </summary>
        /// <param name="processor">The processor to inspect</param>
        /// <param name="serializer">The serializer manager that knows of serialization object stores</param>
        /// <returns>Either the real processor or a wrapper acting as a data proxy for the purposes of checking and loading from the serializer manager</returns>
        private IReportItemProcessor CheckForDataStorageProxy(IReportItemProcessor processor, ISerializedDataSourcesManager serializer)
        {
            // The attribute lookup includes inherited attributes, and only the first match is used
            // to build the proxy.
            var objType = processor.GetType();
            var attributes = objType.GetCustomAttributes(typeof(RequireDataStoreAttribute), true);
            if (attributes.Length > 0)
            {
                var reqAsttribute = attributes[0] as RequireDataStoreAttribute;
                if (reqAsttribute != null)
                {
                    // The proxy gets the requirement and loader types from the attribute, along
                    // with the planner and the serializer, so it can check and load data for the
                    // wrapped processor.
                    return new ReportItemProcessorDataStorageProxy(processor, reqAsttribute.DataStoreRequirementsType, reqAsttribute.DataStoreLoaderType, this.Planner, serializer);
                }
            }
            return processor;
        }

        #endregion //IControlSystemGateway

        /// <summary>
        /// Builds the processing scheme from the region's context, filter, ordering and grouping,
        /// opens it on the evaluation context against the planner's data source, and returns that
        /// source for enumeration.
        /// </summary>
        public IEnumerable OpenDataContextFor(IDataRegion dataRegion)
        {
            DataContract.NotNull(dataRegion, "dataRegion");
            var dataSource = this.Planner.GetDataSourceFor(dataRegion);
            var scheme = new DataProcessingScheme
            {
                DataContext = dataRegion.DataContext,
                Where = dataRegion.Where,
                OrderBy = dataRegion.OrderBy,
                GroupBy = dataRegion.GroupBy,
            };
            this.EvaluationContext.OpenDataContext(scheme, dataSource);
            return dataSource;
        }

        public void SetCurrentItem(IDataRegion dataRegion, object currentItem)
        {
            this.EvaluationContext.SetCurrentItem(currentItem);
        }

        public bool EnumerationStarted
        {
            get { return this.EvaluationContext.EnumerationStarted; }
        }
        
        public void EnumerationFinished()
        {
            this.EvaluationContext.EnumerationFinished = true;
        }

        /// <summary>
        /// Reverses OpenDataContextFor: the evaluation context is closed first, then the planner
        /// drops the region's data source.
        /// </summary>
        public void CloseDataContextFor(IDataRegion dataRegion)
        {
            this.EvaluationContext.CloseDataContext();
            this.Planner.RemoveDataSourceFor(dataRegion);
        }

        public int[] ProcessingStep
        {
            get { return this.EvaluationContext.ProcessingStep; }
        }

        public void IncrementStep()
        {
            this.EvaluationContext.IncrementStep();
        }

        /// <summary>
        /// The returned context can later be handed to RestoreContext to return the evaluation
        /// context to its saved state.
        /// </summary>
        public IControlProcessorContext BackupContext(IControlProcessorContext context)
        {
            return this.EvaluationContext.BackupContext(context);
        }

        public void RestoreContext(IControlProcessorContext context)
        {
            this.EvaluationContext.RestoreContext(context);
        }

        public Guid GetReportDataSourceId(IDataRegion dataRegionItem)
        {
            var dataSource = this.Planner.GetDataSourceFor(dataRegionItem);
            return dataSource.ReportDataSourceId;
        }

        public IEnumerable<BindingEngineError> ResolveBindings(IBindable bindable)
        {
            // The binding manager reports whether the item needs post-processing, and that flag is
            // recorded only on instance report items.
            bool requiresPostProcessing = this.BindingManager.ResolveBindings(bindable);

            var reportItem = bindable as Instance.ReportItem;
            if (reportItem != null)
                reportItem.RequiresPostProcessing = requiresPostProcessing;

            // The result is always empty, so binding errors are not reported through this method.
            return Enumerable.Empty<BindingEngineError>();
        }

        public void Cancel()
        {
            this.CancelationStatus.Cancel();
        }
        
        public bool IsCanceled
        {
            get { return this.CancelationStatus.IsCanceled; }
        }

        public Rectangle AvailableSpace
        {
            get
            {
                // Only the content width and height of the report model are set; the other
                // rectangle members keep their defaults.
                return new Rectangle 
                { 
                    Width = ReportModel.ContentWidth, 
                    Height = ReportModel.ContentHeight, 
                };
            }
        }

        public void AddToCurrentFragment(Instance.ReportItem item)
        {
            // Only sections are added to the current fragment; any other item type is ignored.
            var section = item as Instance.Section;
            if (section != null)
                this.FragmentsManager.AddToCurrentFragment(section);
        }

        public Color GetAlphaBlendedColor(Color color)
        {
            // The color is blended against the report model's content background.
            return Utilities.PerformAlphaBlending(color, ReportModel.ContentBackground);
        }

        public IReportItemMeasurer GetMeasurerFor(Instance.ReportItem reportItem)
        {
            return this.GetMeasurer(reportItem);
        }

        public double GetHeight(string text, string font, double sizeInPt, bool bold, bool italic, bool underline, double width)
        {
            return TextMeasurer.GetHeight(text, font, sizeInPt, bold, italic, underline, width, false);
        }

        public IReportItemPaginator GetPaginatorFor(Instance.ReportItem reportItem)
        {
            return this.GetPaginator(reportItem);
        }

        public Instance.ReportItem Clone(Instance.ReportItem reportItem)
        {
            // The copy is made in the context of the model's report document.
            return DragonSerializer.Clone(this.ReportModel.ReportDocument, reportItem);
        }
        
        /// <summary>
        /// Pushes a new scope starting at step 0: from an empty stack, Open gives [0],
        /// SetPaginationStep(3) gives [3], a second Open gives [3, 0], and Close gives back [3].
        /// </summary>
        public int[] OpenPaginationScope()
        {
            this.paginationStep.Add(0);
            return this.PaginationStep;
        }

        public int[] SetPaginationStep(int step)
        {
            // Only the innermost scope's step changes; with no open scope the index is -1 and the
            // list throws ArgumentOutOfRangeException.
            this.paginationStep[this.paginationStep.Count - 1] = step;
            return this.PaginationStep;
        }

        public int[] ClosePaginationScope()
        {
            // Pops the innermost scope; with no open scope this throws
            // ArgumentOutOfRangeException.
            this.paginationStep.RemoveAt(this.paginationStep.Count - 1);
            return this.PaginationStep;
        }

        public int[] PaginationStep
        {
            // Returns a new array on each read, so callers cannot change the stack through it.
            get { return this.paginationStep.ToArray(); }
        }
        
        /// <summary>
        /// Equals the number of scopes opened and not yet closed.
        /// </summary>
        public int PaginationDepth
        {
            get { return this.paginationStep.Count; }
        }

        #region ControlModelResolver

        /// <summary>
        /// Caches the resolver that ControlResolver fetches from the service model.
        /// </summary>
        private IControlModelResolver ControlModelResolver
        {
            get;
            set;
        }

        #endregion //ControlModelResolver
    }
}
