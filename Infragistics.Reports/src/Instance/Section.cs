namespace Infragistics.Reports.Instance
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using Infragistics.Models.Data;

    #region type

    [System.CodeDom.Compiler.GeneratedCode("Infragistics.Models.Data.Language", "1.0.0.0")]
    internal class Section : ReportItem
    {
        #region fields

        private Color? _background;
        private SectionBase _relatedSection;
        private bool _headerAndFooter;
        private double _overlappedHeight;
        private double _safeHeight;
        private DataCollection<ReportItem> _items;

        #endregion


        public Section(SectionBase section)
        {
            this.RelatedSection = section;
            this.Visible = section.Visible;
        }

        public Section()
        {
        }

        /// <summary>
        /// Gets/sets if measuring is required for the report.
        /// </summary>
        public bool MeasuringRequired { get; set; }

        #region Overrides

        public override Infragistics.Reports.ReportItem RelatedReportItem { get { return this._relatedSection; } }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            var item = new Section(this.RelatedSection)
            {
                PositionXInPx = this.PositionXInPx,
                PositionYInPx = this.PositionYInPx,
                WidthInPx = this.WidthInPx,
                HeightInPx = this.HeightInPx,
                ZIndex = this.ZIndex,
                Visible = this.Visible,

                Background = this.Background,

                BelongsToPageHeader = this.BelongsToPageHeader,
                BelongsToPageFooter = this.BelongsToPageFooter,

                HeaderAndFooter = this.HeaderAndFooter,

                SplittedItem = this.SplittedItem,
                Continuation = this.Continuation,
                OverlappedHeight = this.OverlappedHeight,
                SafeHeight = this.SafeHeight,
                RequiresPostProcessing = this.RequiresPostProcessing,
                IsSearchable = this.IsSearchable
            };

            return item;
        }

        public override void Process(IPostProcessor visitor)
        {
            // Remove all PageBreaks
            this.Items.RemoveWhere(item => item is PageBreak);

            visitor.PostProcessReportItem(this);

            foreach (var item in this.Items)
            {
                item.Process(visitor);
            }
        }

        #endregion

        public Rect Bounds
        {
            get
            {
                return new Rect(0.0, 0.0, this.WidthInPx, this.HeightInPx);
            }
        }

        private Color GetDefaultBackground()
        {
            return this.RelatedSection.Background;
        }

        #region Type Members


        /// <summary>
        /// Provides access to metadata about a specific type.
        /// </summary>
        public static readonly DataType DataTypeInstance = new DataType(
            "Infragistics.Reports.Instance", "Section", DataTypeKind.Instance, typeof(Section), typeof(ReportItem), null,
            (t) => { return new Section(); }, LoadTypeMembers, null);

        private static void LoadTypeMembers(DataType type, DataCollection<DataMember> collection)
        {
            collection.Capacity = 6;
            collection.Add(BackgroundProperty);
            collection.Add(RelatedSectionProperty);
            collection.Add(HeaderAndFooterProperty);
            collection.Add(OverlappedHeightProperty);
            collection.Add(SafeHeightProperty);
            collection.Add(ItemsProperty);
        }


        /// <summary>
        /// Gets the <see cref="DataType"/> that provides metadata about this instance.
        /// </summary>
        /// <returns>A <see cref="DataType"/> instance.</returns>
        public override DataType GetDataType()
        {
            return DataTypeInstance;
        }

        #endregion // Type Members
        #region Serialization



        /// <summary>
        /// Writes the serialized form of this instance. Do not call directly, used for serialization. See <see cref="DataObject.WriteValues"/>
        /// </summary>
        /// <param name="writer">The writer where the values are written to.</param>
        protected override void WriteValues(Infragistics.Models.Data.Serialization.IDataPropertyWriter writer)
        {
            if(this._background.HasValue)
            {
                writer.WriteObject(BackgroundProperty, this._background.Value);
            }
            writer.WriteDataObject(RelatedSectionProperty, this._relatedSection);
            writer.WriteBool(HeaderAndFooterProperty, this._headerAndFooter);
            writer.WriteDouble(OverlappedHeightProperty, this._overlappedHeight);
            writer.WriteDouble(SafeHeightProperty, this._safeHeight);
            if(null != this._items)
            {
                writer.WriteDataObject(ItemsProperty, this._items);
            }
            base.WriteValues(writer);
        }

        /// <summary>
        /// Gets the value of an exisiting property. Do not call directly, used for serialization. See <see cref="DataObject.GetValue"/>
        /// </summary>
        /// <param name="prop">The property to get.</param>
        /// <param name="createDefaultInstance">True if a lazy object, that has not been previously initialized, should be created.</param>
        /// <returns>The value of the property.</returns>
        protected override object GetValue(DataProperty prop, bool createDefaultInstance)
        {
            switch (prop.Name.Length)
            {
                // props of length 5
                case 5:
                    if(prop == ItemsProperty)
                    {
                        return this.Items;
                    }
                    break;
                // props of length 10
                case 10:
                    if(prop == BackgroundProperty)
                    {
                        return this.Background;
                    }
                    if(prop == SafeHeightProperty)
                    {
                        return this.SafeHeight;
                    }
                    break;
                // props of length 14
                case 14:
                    if(prop == RelatedSectionProperty)
                    {
                        return this.RelatedSection;
                    }
                    break;
                // props of length 15
                case 15:
                    if(prop == HeaderAndFooterProperty)
                    {
                        return this.HeaderAndFooter;
                    }
                    break;
                // props of length 16
                case 16:
                    if(prop == OverlappedHeightProperty)
                    {
                        return this.OverlappedHeight;
                    }
                    break;
            }

            return base.GetValue(prop, createDefaultInstance);
        }

        /// <summary>
        /// Sets the value of a property. Do not call directly, used for serialization. See <see cref="DataObject.SetValue"/>.
        /// </summary>
        /// <param name="prop">The property to set.</param>
        /// <param name="value">The value to set.</param>
        protected override void SetValue(DataProperty prop, object value)
        {
            switch (prop.Name.Length)
            {
                // props of length 5
                case 5:
                    if(prop == ItemsProperty)
                    {
                        DataObjectImpl.ThrowCannotSetCollectionProperty("Items");
                    }
                    break;
                // props of length 10
                case 10:
                    if(prop == BackgroundProperty)
                    {
                        if(null == value)
                        {
                            DataObjectImpl.Reset(prop, this, ref this._background);
                        }
                        else
                        {
                            this.Background = (Color)value;
                        }
                        return;
                    }
                    if(prop == SafeHeightProperty)
                    {
                        this.SafeHeight = (double)value;
                        return;
                    }
                    break;
                // props of length 14
                case 14:
                    if(prop == RelatedSectionProperty)
                    {
                        this.RelatedSection = (SectionBase)value;
                        return;
                    }
                    break;
                // props of length 15
                case 15:
                    if(prop == HeaderAndFooterProperty)
                    {
                        this.HeaderAndFooter = (bool)value;
                        return;
                    }
                    break;
                // props of length 16
                case 16:
                    if(prop == OverlappedHeightProperty)
                    {
                        this.OverlappedHeight = (double)value;
                        return;
                    }
                    break;
            }

            base.SetValue(prop, value);
        }

        /// <summary>
        /// Clears a property to its default value.
        /// </summary>
        /// <param name="prop">The property to reset.</param>
        protected override void Reset(DataProperty prop)
        {
            int len = prop.Name.Length;
            if (len == 10 && prop == BackgroundProperty)
            {
                DataObjectImpl.Reset(prop, this, ref this._background);
                return;
            }

            base.Reset(prop);
        }

        /// <summary>
        /// Checks to see if the value of the property is equal to its default value.
        /// </summary>
        /// <param name="prop">The property to check.</param>
        /// <returns>True if the property's value is the default value.</returns>
        protected override bool HasDefaultValue(DataProperty prop)
        {
            int len = prop.Name.Length;
            if (len == 10 && prop == BackgroundProperty)
            {
                return !this._background.HasValue;
            }

            return base.HasDefaultValue(prop);
        }


        #endregion // Serialization
        #region Properties

        #region Background
        /// <summary>
        /// Gets/sets the value of the Background property of <see cref="Section"/>
        /// </summary>
        public static readonly DataProperty BackgroundProperty = DataProperty.Create(DataTypeInstance, "Background", ColorDataType.Instance, default(Color), DataPropertyFlags.NullableBackingField);

        /// <summary>
        /// Gets/sets the <see cref="Color"/> value of the Background property of <see cref="Section"/>.
        /// </summary>
        public Color Background
        {
            get
            {
                if(!this._background.HasValue)
                {
                    return this.GetDefaultBackground();
                }

                return this._background.Value;
            }
            set
            {
                Color? nInternalValue = this._background;
                Color oValue = value;

                if(!nInternalValue.HasValue || nInternalValue.GetValueOrDefault() != oValue)
                {
                    this.SetValue<Color?>(BackgroundProperty, value, null, ref this._background);
                }
            }
        }
        #endregion // Background

        #region RelatedSection
        /// <summary>
        /// Gets/sets the value of the RelatedSection property of <see cref="Section"/>
        /// </summary>
        public static readonly DataProperty RelatedSectionProperty = DataProperty.Create(DataTypeInstance, "RelatedSection", typeof(SectionBase), null, DataPropertyFlags.PersistWithParent | DataPropertyFlags.NonNullable);

        /// <summary>
        /// Gets/sets the <see cref="SectionBase"/> value of the RelatedSection property of <see cref="Section"/>.
        /// </summary>
        public SectionBase RelatedSection
        {
            get
            {
                return this._relatedSection;
            }
            set
            {
                if(this._relatedSection != value)
                {
                    this.SetDataObjectValue(RelatedSectionProperty, value, null, ref this._relatedSection);
                }
            }
        }
        #endregion // RelatedSection

        #region HeaderAndFooter
        /// <summary>
        /// Gets/sets the value of the HeaderAndFooter property of <see cref="Section"/>
        /// </summary>
        public static readonly DataProperty HeaderAndFooterProperty = DataProperty.Create(DataTypeInstance, "HeaderAndFooter", typeof(bool), false, DataPropertyFlags.None);

        /// <summary>
        /// Gets/sets the <see cref="bool"/> value of the HeaderAndFooter property of <see cref="Section"/>.
        /// </summary>
        public bool HeaderAndFooter
        {
            get
            {
                return this._headerAndFooter;
            }
            set
            {
                if(this._headerAndFooter != value)
                {
                    this.SetValue(HeaderAndFooterProperty, value, null, ref this._headerAndFooter);
                }
            }
        }
        #endregion // HeaderAndFooter

        #region OverlappedHeight
        /// <summary>
        /// Gets/sets the value of the OverlappedHeight property of <see cref="Section"/>
        /// </summary>
        public static readonly DataProperty OverlappedHeightProperty = DataProperty.Create(DataTypeInstance, "OverlappedHeight", typeof(double), 0.0, DataPropertyFlags.None);

        /// <summary>
        /// Gets/sets the <see cref="double"/> value of the OverlappedHeight property of <see cref="Section"/>.
        /// </summary>
        public double OverlappedHeight
        {
            get
            {
                return this._overlappedHeight;
            }
            set
            {
                if(this._overlappedHeight != value)
                {
                    this.SetValue(OverlappedHeightProperty, value, null, ref this._overlappedHeight);
                }
            }
        }
        #endregion // OverlappedHeight

        #region SafeHeight
        /// <summary>
        /// Gets/sets the value of the SafeHeight property of <see cref="Section"/>
        /// </summary>
        public static readonly DataProperty SafeHeightProperty = DataProperty.Create(DataTypeInstance, "SafeHeight", typeof(double), 0.0, DataPropertyFlags.None);

        /// <summary>
        /// Gets/sets the <see cref="double"/> value of the SafeHeight property of <see cref="Section"/>.
        /// </summary>
        public double SafeHeight
        {
            get
            {
                return this._safeHeight;
            }
            set
            {
                if(this._safeHeight != value)
                {
                    this.SetValue(SafeHeightProperty, value, null, ref this._safeHeight);
                }
            }
        }
        #endregion // SafeHeight

        #region Items

        /// <summary>
        /// Gets the value of the Items property of <see cref="Section"/>
        /// </summary>
        public static readonly DataProperty ItemsProperty = DataProperty.Create(DataTypeInstance, "Items", typeof(DataCollection<ReportItem>), null, DataPropertyFlags.None);

        /// <summary>
        /// Gets the <see cref="DataCollection{ReportItem}"/> value of the Items property of <see cref="Section"/>.
        /// </summary>
        public DataCollection<ReportItem> Items
        {
            get
            {
                if(null == this._items)
                {
                    this._items = new DataCollection<ReportItem>(this, ItemsProperty);
                    this.NotifyCollectionCreated(ItemsProperty, this._items);
                }

                return this._items;
            }
        }
        #endregion // Items
        #endregion // Properties
    }

    #endregion // Section

}
