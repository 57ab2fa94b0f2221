namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections.Generic;
    using Infragistics.Reports.Instance;

    /// <summary>
    /// This visitor goes through a fragment and merges the data sources into any report item that has them to merge.
    /// </summary>
    internal class FragmentDataSourceMergeVisitor : DataSourceMergeVisitor
    {
        private readonly Fragment _fragment;

        public FragmentDataSourceMergeVisitor(Fragment fragment, IDictionary<Guid, byte[]> serializedDataSources)
            : base(serializedDataSources)
        {
            DataContract.NotNull(fragment, "fragment");

            this._fragment = fragment;
        }

        #region VisitEnter of DataSourceMergeVisitor

        public override void VisitEnter()
        {
            // The fragment is accepted unconditionally; the constructor guarantees that it is not
            // null.
            VisitedBase visited = new VisitedBase(this);

            visited.Accept(this._fragment);
        }
        #endregion
    }
}
