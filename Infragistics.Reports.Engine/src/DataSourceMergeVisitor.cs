/*
 * Puts deserialized data sources back into charts while a report tree is walked. Only
 * VisitEnter(Chart) does any work. It reads the chart's data-requirement string and takes one
 * '#'-separated group per series. It then looks up the serialized bytes for the first ID of each
 * group and assigns the deserialized result to that series' DataSource. The bytes come either from
 * a dictionary or from an ISerializedDataSourcesManager, whichever the constructor received, and
 * the parameterless VisitEnter starts the walk at the page if one was given.
 */
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Infragistics.Reports.Engine.Data;
    using Infragistics.Reports.Instance;

    internal class DataSourceMergeVisitor : IReportItemVisitor
    {
        private readonly Page _page;
        /// <summary>
        /// Each constructor sets exactly one of these two lookups, and the other stays null.
        /// </summary>
        private readonly IDictionary<Guid, byte[]> _serializedDataSources;
        private readonly ISerializedDataSourcesManager _serializedDataSourcesManager;

        public DataSourceMergeVisitor(ISerializedDataSourcesManager serializedDataSourcesManager)
        {
            DataContract.NotNull(serializedDataSourcesManager, "serializedDataSourcesManager");

            _serializedDataSourcesManager = serializedDataSourcesManager;
        }

        public DataSourceMergeVisitor(IDictionary<Guid, byte[]> serializedDataSources)
        {
            DataContract.NotNull(serializedDataSources, "serializedDataSources");

            _serializedDataSources = serializedDataSources;
        }

        /// <summary>
        /// Chains to the dictionary constructor, so both arguments are null-checked.
        /// </summary>
        public DataSourceMergeVisitor(Page page, IDictionary<Guid, byte[]> serializedDataSources)
            : this(serializedDataSources)
        {
            DataContract.NotNull(page, "page");
            
            _page = page;
        }

        #region IReportItemVisitor Members

        public ICancelationProvider CancelationProvider
        {
            get;
            set;
        }

        public void VisitEnter(Fragment reportItem)
        {
            // do nothing as this case is handled by the ReportProcessor that creates the appropriate visitor
        }

        public void VisitLeave(Fragment reportItem)
        {
            // do nothing as this case is handled by the ReportProcessor that creates the appropriate visitor
        }

        public void VisitEnter(Page reportItem)
        {
        }

        public void VisitLeave(Page reportItem)
        {
        }

        public void VisitEnter(Section reportItem)
        {
        }

        public void VisitLeave(Section reportItem)
        {
        }

        public void VisitEnter(Label reportItem)
        {
        }

        public void VisitLeave(Label reportItem)
        {
        }

        public void VisitEnter(Table reportItem)
        {
        }

        public void VisitLeave(Table reportItem)
        {
        }

        public void VisitEnter(TableRecord reportItem)
        {
        }

        public void VisitLeave(TableRecord reportItem)
        {
        }

        public void VisitEnter(TableRecordField reportItem)
        {
        }

        public void VisitLeave(TableRecordField reportItem)
        {
        }

        public void VisitEnter(Image reportItem)
        {
        }

        public void VisitLeave(Image reportItem)
        {
        }

        public void VisitEnter(HorizontalLine reportItem)
        {
        }

        public void VisitLeave(HorizontalLine reportItem)
        {
        }

        #endregion

        #region IVisitor<Infragistics.Reports.Instance.Fragment> Members

        /// <summary>
        /// Virtual so that a derived visitor can start the walk from another root; without a page,
        /// nothing is visited.
        /// </summary>
        public virtual void VisitEnter()
        {
            VisitedBase visited = new VisitedBase(this);
            
            if (this._page != null)
            {
                visited.Accept(this._page);
            }
        }

        #endregion

        #region IVisitor<Infragistics.Reports.Instance.Page> Members

        public void VisitLeave()
        {
            // do nothing as this case is handled by the ReportProcessor that creates the appropriate visitor
        }

        #endregion

        #region IVisitor<Infragistics.Reports.Instance.Chart> Members

        public void VisitEnter(Chart reportItem)
        {
            DataContract.NotNull(reportItem, "reportItem");

            string serializedDataSourceIds = ReportItem.GetDataRequirementsProperties(reportItem);

            // A chart with no recorded data requirements keeps its series unchanged.
            if (String.IsNullOrEmpty(serializedDataSourceIds))
            {
                return;
            }

            // groups of IDs are separated by '#', the IDs inside a group by ';'
            string[] serializedDataSourceIdGroups = serializedDataSourceIds.Split('#');
            // get the data source for each series in this chart
            int currentIndex = 0;

            foreach (ChartSeries chartSeries in reportItem.ChartSeries)
            {
                // Groups are matched to series by position, so a string with two '#'-separated
                // groups gives series 0 the first group and series 1 the second; a series past the
                // last group makes this index throw.
                string serializedDataSourceIdGroup = serializedDataSourceIdGroups[currentIndex];
                string[] serializedDataSourceId = 
                    serializedDataSourceIdGroup.Split(';');

                // all "GetSerializedDataSource" calls will result in the same Id - the one that identifies the corners/points/group by data source
                byte[] serializedDataSource =
                    this.GetSerializedDataSourceHelper(new Guid(serializedDataSourceId[0]));

                // When no bytes are found, the series keeps its current DataSource.
                if (serializedDataSource != null)
                {
                    IEnumerable deserializedDataSource = DataSourceSerializerHelper.Deserialize(serializedDataSource);
                    chartSeries.DataSource = deserializedDataSource;
                }

                currentIndex++;
            }
        }

        public void VisitLeave(Chart reportItem)
        {
            // do nothing as this case is handled by the ReportProcessor that creates the appropriate visitor
        }

        #endregion

        private byte[] GetSerializedDataSourceHelper(Guid serializedDataSourceId)
        {
            byte[] serializedDataSource = null;
            
            if (this._serializedDataSources != null)
            {
                // The dictionary indexer throws KeyNotFoundException for an ID that is not
                // present.
                serializedDataSource = this._serializedDataSources[serializedDataSourceId];
            }

            // Checked after the dictionary, but since each constructor sets only one source, only
            // one of these branches ever takes effect.
            if (this._serializedDataSourcesManager != null)
            {
                serializedDataSource = this._serializedDataSourcesManager.GetDataSource(serializedDataSourceId);
            }

            return serializedDataSource;
        }
    }
}
