/*
 * Splits a section across pages. The section may arrive in several parts, later ones being
 * continuations. AppendPart creates a host paginator for each child item and shifts it below the
 * height gathered so far. Paginators of children that are themselves split are kept by data id, so
 * their continuations are appended to the same paginator. Split runs once per page and does one of
 * three things: it hands back the whole section, asks for more space or a new page, or fills a
 * buffered empty section with the children's split pieces through ProcessPaginators. BuildResult
 * then hands the buffer over and clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Globalization;

namespace Infragistics.Reports.Engine
{
    using Infragistics.Reports.Instance;

    internal sealed class SectionPaginator : ComposedPaginatorBase
    {
        #region Members

        /// <summary>
        /// Holds child paginators that are still waiting for continuation parts; an entry is
        /// removed once that child's last part is appended.
        /// </summary>
        private readonly IDictionary<Guid, IReportItemPaginator> splittedPaginators 
            = new Dictionary<Guid, IReportItemPaginator>();

        #endregion


        #region Construction

        internal SectionPaginator( Section section, IControlPaginatorHost host )
        {
            this.Item = this.Section = section;
            this.Host = host;
            this.AppendPart( section, !section.SplittedItem );
            // Taking the shortcut is allowed only when building is complete and every child
            // paginator is a DefaultControlPaginator. In that case Split can return the original
            // section whole.
            this.Shortcutable = this.BuildState == PaginatorBuildState.Completed && this.Paginators.All( p => p is DefaultControlPaginator );
            // Keep-together checks apply only until the first page result is built; BuildResult
            // clears this flag.
            this.FirstSplit = true;
        }

        #endregion


        #region Properties

        private Section Section { get; set; }

        private Section BufferedSection { get; set; }

        private double PreviousProgress { get; set; }

        private double SafeHeight { get; set; }

        private bool Shortcutable { get; set; }

        private bool FirstSplit { get; set; }

        #endregion


        #region Overrides

        /// <summary>
        /// This is the height not yet handed out. For example, SafeHeight 500 with PreviousProgress
        /// 300 gives 200.
        /// </summary>
        public override double Height { get { return this.SafeHeight - this.PreviousProgress; } }

        public override bool BreakBefore { get { return this.Section != null && this.Section.RelatedSection != null && this.Section.RelatedSection.InsertPageBreakBefore; } }

        public override bool BreakAfter { get { return this.Section != null && this.Section.RelatedSection != null && this.Section.RelatedSection.InsertPageBreakAfter; } }

        public override bool AppendPart( ReportItem part, bool lastPart )
        {
            if ( lastPart )
                this.BuildState = PaginatorBuildState.Completed;

            Section section = part as Section;
            if ( section != null )
            {
                // This overrides the state set from lastPart above whenever the part is a Section.
                this.BuildState = section.SplittedItem ? PaginatorBuildState.Initializing : PaginatorBuildState.Completed;

                foreach ( ReportItem reportItem in section.Items )
                {
                    // A continuation item is matched to its earlier paginator through the related
                    // item's data id.
                    Guid reportItemId = reportItem.RelatedReportItem.DataId.GetUuid();

                    if ( reportItem.Continuation && this.splittedPaginators.ContainsKey( reportItemId ) )
                    {
                        this.splittedPaginators[reportItemId].AppendPart( reportItem, !reportItem.SplittedItem );
                        if ( !reportItem.SplittedItem )
                            this.splittedPaginators.Remove( reportItemId );
                    }
                    else
                    {
                        IReportItemPaginator paginator = this.Host.GetPaginatorFor( reportItem );
                        // Moves the new child below the content still pending on the current page.
                        // For example, SafeHeight 400 with PreviousProgress 150 moves it down 250.
                        paginator.DisplaceBy( this.SafeHeight - this.PreviousProgress );
                        this.Paginators.Add( paginator );
                        if ( reportItem.SplittedItem )
                            this.splittedPaginators[reportItemId] = paginator;
                    }
                }

                // A section that cannot grow is capped at its designed pixel height. For example,
                // 300 plus a 200 part with a 400 design gives 400.
                if (Section.RelatedSection.CanGrow)
                    this.SafeHeight += section.SafeHeight;
                else
                    this.SafeHeight = Math.Min( this.SafeHeight + section.SafeHeight, this.Section.RelatedSection.Height.InPixels );
            }

            return true;
        }

        public override IEnumerable<ReportItem> Split( double currentAvailableHeight, double maximumAvailableHeight, out double totalHeight )
        {
            totalHeight = 0;
            if ( this.Shortcutable && this.SafeHeight <= currentAvailableHeight )
            {
                totalHeight = this.SafeHeight;
                this.SplitState = PaginatorSplitState.AllReportItemTaken;
                return new List<ReportItem>() { this.Section };
            }

            // A fixed-height section waits for all its parts before splitting.
            if ( !this.Section.RelatedSection.CanGrow && this.BuildState == PaginatorBuildState.Initializing )
            {
                this.SplitState = PaginatorSplitState.MoreAvailableSpaceRequired;
                return Enumerable.Empty<ReportItem>();
            }

            // A keep-together section waits while its parts are still arriving and it would fit on
            // an empty page. If it fits on an empty page but not in the current space, it asks to
            // be placed on a new page instead.
            if ( this.Section.RelatedSection.KeepTogether && this.FirstSplit )
            {
                if ( this.BuildState == PaginatorBuildState.Initializing && this.SafeHeight < maximumAvailableHeight )
                {
                    this.SplitState = PaginatorSplitState.MoreAvailableSpaceRequired;
                    return Enumerable.Empty<ReportItem>();
                }
                else if ( this.SafeHeight > currentAvailableHeight && this.SafeHeight <= maximumAvailableHeight )
                {
                    this.SplitState = PaginatorSplitState.KeepTogetherRepeatOnNewPage;
                    return Enumerable.Empty<ReportItem>();
                }
            }

            // While more parts may still come, less than one pixel of remaining content is not
            // worth splitting.
            if ( this.BuildState == PaginatorBuildState.Initializing && this.SafeHeight - this.PreviousProgress < 1 )
            {
                this.SplitState = PaginatorSplitState.MoreAvailableSpaceRequired;
                return Enumerable.Empty<ReportItem>();
            }

            // This is the default outcome; ProcessPaginators may change it to ask for space or a
            // new page.
            this.SplitState = PaginatorSplitState.MoreReportItemsMightExistOnNextPage;
            this.ProcessPaginators( ref currentAvailableHeight, maximumAvailableHeight );

            if ( this.SplitState == PaginatorSplitState.MoreAvailableSpaceRequired || this.SplitState == PaginatorSplitState.KeepTogetherRepeatOnNewPage )
                return Enumerable.Empty<ReportItem>();

            return this.BuildResult( out totalHeight );
        }

        public override string ToString()
        {
            return string.Format( CultureInfo.InvariantCulture, "Section {0} '{1}'", this.Item.GetPath(), this.Item.RelatedReportItem.Name );
        } 

        [ControlPaginatorFactory( typeof( Section ) )]
        public static IReportItemPaginator SectionPaginatorFactory( ReportItem item, IControlPaginatorHost host )
        {
            return new SectionPaginator( (Section)item, host );
        }

        #endregion


        #region Methods

        protected override void ProcessPaginators( ref double currentAvailableHeight, double maximumAvailableHeight )
        { 
            this.BufferedSection = this.BufferedSection ?? (Section)this.Section.CreateNewEmptyReportItemBasedOn();
            // The slice taken on this page. For example, 250 available with 400 remaining gives
            // 250, so bottom becomes PreviousProgress plus 250.
            this.BufferHeight = Math.Min( currentAvailableHeight, this.SafeHeight - this.PreviousProgress );

            double bottom = this.PreviousProgress + this.BufferHeight; // Bottom on the current page
            double tallestPaginatorHeight = 0;
            double lowestPaginatorBottom = 0;
            double firstSplitDisplaceBy = 0;
            // Only children that start inside the slice are split now. Positions are relative to
            // the current page, because paginators are moved up by BufferHeight after each page.
            foreach ( IReportItemPaginator paginator in this.Paginators.Where( paginator => paginator.Item.PositionYInPx < this.BufferHeight ) )
            {
                bool composed = paginator is ComposedPaginatorBase;
                double positionY = paginator.Item.PositionYInPx;
                // The remaining height of a composed child before the split, used below to measure
                // how much it grew.
                double initialHeight = composed ? paginator.Height : 0;
                double splitHeight;
                this.BufferedSection.Items.AddRange( paginator.Split( currentAvailableHeight, maximumAvailableHeight, out splitHeight ) );
                
                if ( paginator.SplitState == PaginatorSplitState.MoreAvailableSpaceRequired )
                {
                    this.SplitState = PaginatorSplitState.MoreAvailableSpaceRequired;
                    break;
                }

                if ( paginator.SplitState == PaginatorSplitState.KeepTogetherRepeatOnNewPage )
                {
                    // This offset, added after the move up by BufferHeight, puts the keep-together
                    // child's top at the start of the next page. For example, with the child at
                    // 180 and the slice at 250, the offset is 70.
                    firstSplitDisplaceBy = this.BufferHeight - paginator.Item.PositionYInPx;
                    break;
                }

                if ( composed && paginator.SplitState != PaginatorSplitState.AllReportItemTaken )
                {
                    double paginatorHeight = paginator.Height;
                    // How much an unfinished composed child grew. For example, initial 300, 200
                    // placed and 150 left gives 50.
                    tallestPaginatorHeight = Math.Max( tallestPaginatorHeight, paginatorHeight + splitHeight - initialHeight );
                    // The gap between the end of the placed piece and the bottom of the slice. For
                    // example, 250 minus (20 + 200) gives 30.
                    lowestPaginatorBottom = Math.Max( lowestPaginatorBottom, this.BufferHeight - ( positionY + splitHeight ) );
                }
            }

            // The Paginators.Any check below relies on this running first.
            this.CleanFinishedPaginators();
            if ( this.SplitState == PaginatorSplitState.MoreReportItemsMightExistOnNextPage )
            {
                if ( !this.Paginators.Any() )
                {
                    if ( this.BuildState == PaginatorBuildState.Initializing && currentAvailableHeight > 0 )
                    {
                        this.SplitState = PaginatorSplitState.MoreAvailableSpaceRequired;
                        return;
                    }
                    else if ( this.BuildState == PaginatorBuildState.Completed && bottom > this.SafeHeight - 1 )
                    {
                        this.SplitState = PaginatorSplitState.AllReportItemTaken;
                        return;
                    }
                }

                if ( !this.Section.RelatedSection.CanGrow )
                {
                    // Once the slice reaches the designed height (within one pixel), the fixed
                    // section is finished and anything below is dropped.
                    if ( bottom > this.Section.RelatedSection.Height.InPixels - 1 )
                    {
                        this.SplitState = PaginatorSplitState.AllReportItemTaken;
                        return;
                    }
                }

                List<double> heightsAfterSplit = new List<double>();
                foreach ( IReportItemPaginator paginator in this.Paginators )
                {
                    // Moves each child into the next page's coordinates, then pushes it down by
                    // the growth and keep-together offsets.
                    paginator.DisplaceBy( -this.BufferHeight );
                    paginator.DisplaceBy( firstSplitDisplaceBy + tallestPaginatorHeight + lowestPaginatorBottom );
                    // Each child that is still building gives a possible new SafeHeight: the
                    // bottom of this page plus its position and remaining height.
                    if ( paginator.BuildState == PaginatorBuildState.Initializing )
                        heightsAfterSplit.Add( bottom + paginator.Item.PositionYInPx + paginator.Height );
                }

                this.PreviousProgress += this.BufferHeight;
                if ( this.Section.RelatedSection.CanGrow )
                {
                    // A growing section takes the smallest of those candidates. If there are none,
                    // it grows by the same offsets given to the children.
                    if ( heightsAfterSplit.Any() )
                        this.SafeHeight = heightsAfterSplit.Min();
                    else
                        this.SafeHeight += firstSplitDisplaceBy + tallestPaginatorHeight + lowestPaginatorBottom;
                }
            }
        }

        protected override List<ReportItem> BuildResult( out double totalHeight )
        { 
            Section result = this.BufferedSection;
            // The result is as tall as the slice. Clearing the buffer makes the next Split start a
            // fresh empty section, and the shortcut is turned off because the original section is
            // no longer whole.
            result.HeightInPx = totalHeight = this.BufferHeight;
            this.BufferedSection = null;
            this.BufferHeight = 0.0;
            this.Shortcutable = false;
            this.FirstSplit = false;
            return new List<ReportItem>() { result };
        }

        #endregion
    }
}
