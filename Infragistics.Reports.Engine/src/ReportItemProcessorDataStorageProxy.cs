/*
 * Wraps a report item processor and forwards processing, cancellation, status and definition to
 * it. On the inner processor's first pass, it builds the data store requirements for the produced
 * instance. When the planner enables serialization, each required data source is serialized into
 * the serialized-sources manager and then removed from the planner. The result is stamped with a
 * requirements string, the loader type name and a deserialization flag. RequireDataStoreAttribute
 * carries the same pair of requirements and loader types.
 */
using System;
using Infragistics.Reports.Instance;
using System.Text;
using Infragistics.Reports.Engine.Data;
using System.IO;
using Infragistics.Reports.Engine.Data.Sampling.DataStores;
using Infragistics.Reports.Expressions.Evaluation;

namespace Infragistics.Reports.Engine
{
    /// <summary>
    /// Restart is not supported, so this proxy wraps a single processing run.
    /// </summary>
    internal class ReportItemProcessorDataStorageProxy : IReportItemProcessor
    {
        #region Members

        /// <summary>
        /// The <see cref="IReportItemProcessor"/> this proxy relates.
        /// </summary>
        private readonly IReportItemProcessor _reportItemProcessor;

        /// <summary>
        /// The type of <see cref="IDataStoreRequirements"/>.
        /// </summary>
        private readonly Type _dataStoreRequirementsType;

        /// <summary>
        /// The type of <see cref="IDataStoreLoader"/>.
        /// </summary>
        private readonly Type _dataStoreLoaderType;
        /// <summary>
        /// The planner supplies the serialization switch and the data sources looked up by id.
        /// </summary>
        private readonly IPlanner _planner;
        private readonly ISerializedDataSourcesManager _serializedDataSourcesManager;
        /// <summary>
        /// Replaced on every first-pass call to ProcessItem.
        /// </summary>
        private IDataStoreRequirements _dataStoreRequirements;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Arguments are stored without checks; the loader type is dereferenced only when a
        /// requirements object is created.
        /// </summary>
        public ReportItemProcessorDataStorageProxy(IReportItemProcessor reportItemProcessor,
                                                   Type dataStoreRequirementsType,
                                                   Type dataStoreLoaderType,
                                                   IPlanner planner,
                                                   ISerializedDataSourcesManager serializedDataSourcesManager)
        {
            _reportItemProcessor = reportItemProcessor;
            _dataStoreRequirementsType = dataStoreRequirementsType;
            _dataStoreLoaderType = dataStoreLoaderType;
            _planner = planner;
            _serializedDataSourcesManager = serializedDataSourcesManager;
        }

        #endregion Constructors
        
        #region Methods

        #region Public

        public Instance.ReportItem ProcessItem(Rectangle boundaries)
        {
            try
            {
                // The inner processor runs first, so the status checked next is its status after
                // this call.
                Instance.ReportItem result = _reportItemProcessor.ProcessItem(boundaries);

                if (this.ProcessingStatus == ProcessingStatus.FirstPass)
                {
                    // The requirements type needs a constructor that takes the produced instance.
                    // If the created object is not IDataStoreRequirements, the result is returned
                    // without being stamped.
                    _dataStoreRequirements = Activator.CreateInstance(_dataStoreRequirementsType, result) as IDataStoreRequirements;
                    if (_dataStoreRequirements != null)
                    {
                        DataStoreRequirement[] requirements = _dataStoreRequirements.GetDataRequirements();
                        StringBuilder sb = new StringBuilder();
                        foreach (DataStoreRequirement req in requirements)
                        {
                            // A new id is generated for every requirement, even when nothing is
                            // serialized.
                            Guid id = Guid.NewGuid();
                            // A requirement is serialized only when the planner allows it and the
                            // requirement names a data source, meaning its id is not Guid.Empty.
                            if (_planner.SerializeDataSources && req.ReportDataSourceId != Guid.Empty)
                            {
                                IReportDataSource iReportDataSource = this._planner.GetDataSourceById(req.ReportDataSourceId);
                                using (var _stream = new MemoryStream())
                                {
                                    DataSourceSerializerHelper.Serialize(_stream, iReportDataSource, req.RequiredFields);
                                    // GetBuffer returns the whole underlying array, which can be
                                    // larger than the data written. For example, 300 written bytes
                                    // in a 512-byte buffer are copied into a 300-byte array.
                                    byte[] buffer = _stream.GetBuffer();
                                    byte[] newBuffer = new byte[_stream.Length];
                                    Array.Copy(buffer, newBuffer, newBuffer.Length);
                                    _serializedDataSourcesManager.AddDataSource(id, newBuffer);
                                }
                                // The source is removed from the planner only after its bytes are
                                // stored under the new id.
                                this._planner.RemoveDataSourceById(req.ReportDataSourceId);
                            }
                            // Each requirement appends "id;expression#", so two requirements give
                            // "id1;expr1#id2;expr2#".
                            sb.Append(id);
                            sb.Append(";");
                            sb.Append(req.Expression);
                            sb.Append("#");
                        }
                        // The flag mirrors the planner setting whether or not any source was
                        // actually serialized.
                        Instance.ReportItem.SetRequiresDeserialization(result, this._planner.SerializeDataSources);
                        Instance.ReportItem.SetDataStoreLoaderTypeString(result, _dataStoreLoaderType.FullName);
                        Instance.ReportItem.SetDataRequirementsProperties(result, sb.ToString());
                    }
                }

                return result;
            }
            catch(InternalEngineException)
            {
                // Engine exceptions pass through unchanged; any other exception, including a
                // failed Activator call, is wrapped using the inner processor's definition.
                throw;
            }
            catch (Exception ex)
            {
                ReportItemProcessorEngineError engErr = new ReportItemProcessorEngineError(this._reportItemProcessor.ReportItemDefinition);
                throw new InternalProcessorException(engErr.Message, ex);
            }
        }

        public void Cancel()
        {
            // Cancellation goes straight to the wrapped processor.
            _reportItemProcessor.Cancel();
        }

        public void Restart()
        {
            throw new NotSupportedException();
        }

        #endregion Public

        #endregion Methods

        #region Properties

        public ProcessingStatus ProcessingStatus
        {
            get
            {
                // Status and definition always come from the wrapped processor, not from the
                // proxy.
                return _reportItemProcessor.ProcessingStatus;
            }
        }

        public ReportItem ReportItemDefinition
        {
            get
            {
                return _reportItemProcessor.ReportItemDefinition;
            }
        }



        #endregion Properties
    }

    /// <summary>
    /// Indicates the data store requirements and loader types of a report item processor.
    /// </summary>
    internal sealed class RequireDataStoreAttribute : Attribute
    {
        /// <summary>
        /// Both types are stored as given, with no validation.
        /// </summary>
        public RequireDataStoreAttribute(Type dataStoreRequirementsType, Type dataStoreLoaderType)
        {
            this.DataStoreRequirementsType = dataStoreRequirementsType;
            this.DataStoreLoaderType = dataStoreLoaderType;
        }

        public Type DataStoreRequirementsType
        {
            get;
            private set;
        }
        
        public Type DataStoreLoaderType
        {
            get;
            private set;
        }
    }
}
