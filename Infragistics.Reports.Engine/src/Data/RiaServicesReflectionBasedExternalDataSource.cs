/*
 * Exposes the Data of a DomainDataSource object that is reached only through reflection, and makes
 * sure the data has loaded before handing it out. The Data getter reads the current data on the UI
 * thread. If that data is empty, one instance per domain data source claims the manual load
 * through a static shared collection and calls Load. Readers that found empty data then wait on an
 * AutoResetEvent, which OnDataLoaded sets when the LoadedData event fires. The wait ends on
 * success, on a reported error (rethrown as an EngineDataException) or on timeout, and Dispose
 * releases both the claim and the event handler.
 */
namespace Infragistics.Reports.Engine.Data
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Threading;

    internal class RiaServicesReflectionBasedExternalDataSource : IExternalDataSource
    {
        private const string DomainDataSourceClassName = "System.Windows.Controls.DomainDataSource";
        private const string AutoLoadPropertyName = "AutoLoad";
        private const string DataPropertyName = "Data";
        private const string IsLoadingDataPropertyName = "IsLoadingData";
        private const string LoadMethodName = "Load";
        private const string LoadedDataEventName = "LoadedData";
        private const string IsEmptyDomainDataSourceViewPropertyName = "IsEmpty";
        private const string HasErrorPropertytName = "HasError";
        private const string ErrorPropertytName = "Error";
        /// <summary>
        /// A load gets up to 40 rounds of 1000 ms, so about 40 seconds, before the timeout error is
        /// thrown.
        /// </summary>
        private const int TimeOutRepetitions = 40;
        private const int TimeOutInterval = 1000;

        /// <summary>
        /// Shared by all instances, it holds each domain data source whose manual Load has been
        /// claimed, so concurrent readers of the same source start Load only once.
        /// </summary>
        private static readonly Collection<object> _manualLoadingQueued = new Collection<object>();
        private readonly string _dataSourceName;
        private readonly object _domainDataSource;
        private readonly Delegate _loadedData;
        private readonly AutoResetEvent _monitor;
        private bool _isDataLoaded;
        private bool _hasError;
        private Exception _error;
        /// <summary>
        /// True while this instance holds the claim in _manualLoadingQueued and must therefore
        /// remove it again.
        /// </summary>
        private bool _doManualLoadResponsible;

        internal RiaServicesReflectionBasedExternalDataSource(string dataSourceName, object domainDataSource)
        {
            _dataSourceName = dataSourceName;
            _domainDataSource = domainDataSource;
            // Hooks OnDataLoaded to LoadedData by reflection; the returned delegate is kept so
            // that the same handler can be removed later in OnDataLoaded and Dispose.
            _loadedData = ReflectionHelper.RegisterEventHandler(_domainDataSource, LoadedDataEventName, this,
                                                                "OnDataLoaded");
            _monitor = new AutoResetEvent(false);
        }

        public static bool IsRiaServicesDataSource(Type type)
        {
            // Compares the exact full type name, so a null type, or a subclass with a different
            // name, gives false.
            return type != null && type.FullName != null && type.FullName.Equals(DomainDataSourceClassName);
        }

        public string DataSourceName
        {
            get
            {
                return _dataSourceName;
            }
        }

        public IEnumerable Data
        {
            get
            {
                IEnumerable data = null;

                if (_isDataLoaded == false)
                {
                    #region problem with binding of RIA 214
                    try
                    {
                        bool autoLoad = AutoLoad;

                        // Equivalent to !(autoLoad && IsLoadingData): when an automatic load is
                        // already running, data stays null and the code below just waits for that
                        // load.
                        if ((autoLoad && !IsLoadingData) || autoLoad == false)
                        {
                            data = GetData();

                            if (IsEmptyData(data))
                            {
                                // The lock makes the check-and-add atomic between instances that
                                // share this domain data source; only the first instance to add it
                                // becomes responsible for Load.
                                lock (_domainDataSource)
                                {
                                    if (_manualLoadingQueued.Contains(_domainDataSource) == false)
                                    {
                                        _manualLoadingQueued.Add(_domainDataSource);
                                        _doManualLoadResponsible = true;
                                    }
                                }

                                if (_doManualLoadResponsible)
                                {
                                    Load();
                                }
                            }
                        }

                        // Data is null here when an automatic load was running, and empty after
                        // Load or when another instance holds the claim; non-empty data skips the
                        // wait.
                        if (IsEmptyData(data))
                        {
                            // WaitOne returns early once OnDataLoaded sets the event, and the
                            // flags are rechecked each round, so a load that already finished ends
                            // the loop at once.
                            for (int i = 0; i < TimeOutRepetitions && _isDataLoaded == false && _hasError == false; i++)
                            {
                                _monitor.WaitOne(TimeOutInterval);
                            }

                            // An error wins over a timeout, and the domain data source's own
                            // exception is kept inside the DataEngineError.
                            if (_hasError)
                            {
                                throw new EngineDataException(SR.RIAServicesGeneralErrorErrorMsg,
                                                              new DataEngineError(_dataSourceName, _error, ErrorSeverity.Medium));
                            }

                            if (_isDataLoaded == false)
                            {
                                throw new EngineDataException(SR.RIAServicesConnectionTimeOutErrorMsg);
                            }
                        }
                    }
                    finally
                    {
                        // Runs on success, error and timeout alike, so the claim is released and a
                        // later read can load again.
                        if (_doManualLoadResponsible)
                        {
                            _manualLoadingQueued.Remove(_domainDataSource);
                            _doManualLoadResponsible = false;
                        }
                    }
                    #endregion problem with binding of RIA 214
                }

                // Read again because the earlier value may have been null or empty; the result is
                // wrapped in an EnumerableAdapter.
                data = GetData();

                return new EnumerableAdapter(data);
            }
        }

        private bool AutoLoad
        {
            get
            {
                return UiThreadHelper.EvaluateInUiThread(() =>
                               ReflectionHelper.GetProperty<bool>(_domainDataSource,
                                                                                   AutoLoadPropertyName),
                                                        e => new EngineDataException(SR.RIAServicesGeneralErrorErrorMsg, e));
            }
        }

        private bool IsLoadingData
        {
            get
            {
                return
                    UiThreadHelper.EvaluateInUiThread(() =>
                                      ReflectionHelper.GetProperty<bool>(_domainDataSource,
                                                                                          IsLoadingDataPropertyName),
                                                        e => new EngineDataException(SR.RIAServicesGeneralErrorErrorMsg, e));
            }
        }

        public void Dispose()
        {
            if (_doManualLoadResponsible)
            {
                _manualLoadingQueued.Remove(_domainDataSource);
            }
            ReflectionHelper.UnregisterEventHandler(_domainDataSource, LoadedDataEventName, _loadedData);
            _monitor.Dispose();
        }

        internal void OnDataLoaded(object sender, EventArgs e)
        {
            // The handler is removed on the first event, so each instance observes only one load
            // completion.
            ReflectionHelper.UnregisterEventHandler(_domainDataSource, LoadedDataEventName, _loadedData);

            // HasError and Error are read from the event arguments by reflection, and exactly one
            // of the two flags is set before the waiting reader is woken.
            if (ReflectionHelper.GetProperty<bool>(e, HasErrorPropertytName))
            {
                _hasError = true;
                _error = ReflectionHelper.GetProperty<Exception>(e,
                                                                                          ErrorPropertytName);
            }
            else
            {
                _isDataLoaded = true;
            }

            _monitor.Set();
        }

        private static bool IsEmptyData(IEnumerable data)
        {
            // Null counts as empty; otherwise the view's IsEmpty property is read by reflection,
            // here without switching to the UI thread.
            return data == null || ReflectionHelper.GetProperty<bool>(data, IsEmptyDomainDataSourceViewPropertyName);
        }

        private IEnumerable GetData()
        {
            return UiThreadHelper.EvaluateInUiThread(() =>
                                            ReflectionHelper.GetProperty<IEnumerable>(_domainDataSource,
                                                                                        DataPropertyName),
                                                           e => new EngineDataException(SR.RIAServicesGeneralErrorErrorMsg, e));
        }

        private void Load()
        {
            UiThreadHelper.DoInUiThread(() =>
            {
                // Checked again on the UI thread so that Load is not started while a load is
                // already in progress.
                if (!IsLoadingData)
                {
                    // Finds the public Load method by name and calls it with no arguments.
                    MethodInfo method = _domainDataSource.GetType().GetMethod(LoadMethodName);
                    method.Invoke(_domainDataSource, new object[0]);
                }
            },
                                                e =>
                                                new EngineDataException(SR.RIAServicesGeneralErrorErrorMsg, e));
        }
    }
}
