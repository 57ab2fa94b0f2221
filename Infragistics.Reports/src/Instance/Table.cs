namespace Infragistics.Reports.Instance
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Infragistics.Models.Data;


    #region type

    [System.CodeDom.Compiler.GeneratedCode("Infragistics.Models.Data.Language", "1.0.0.0")]
    internal class Table : ReportItem
    {
        private List<Rect> _cellRects;
        private int _columnsCount;
        private DataCollection<double> _columnWidths;
        private DataCollection<double> _rowHeights;
        private Color _borderColor;
        private Thickness _borderThickness;
        private Color _gridLinesColor;
        private Measure _gridLinesThickness;
        private DataCollection<TableRecord> _records;
        private Infragistics.Reports.Table _relatedTable;

        public Table(Infragistics.Reports.Table table)
            : base()
        {
            this.RelatedTable = table;
            this.Visible = this.RelatedTable.Visible;

            this.BorderColor = this.RelatedTable.BorderColor;
            this.BorderThickness = this.RelatedTable.BorderThickness;
            this.GridLinesColor = this.RelatedTable.GridLinesColor;
            this.GridLinesThickness = this.RelatedTable.GridLinesThickness;
        }

        public Table()
        {
        }

        public override Infragistics.Reports.ReportItem RelatedReportItem { get { return this.RelatedTable; } }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            var item = new Table(this.RelatedTable)
            {
                PositionXInPx = this.PositionXInPx,
                PositionYInPx = this.PositionYInPx,
                WidthInPx = this.WidthInPx,
                HeightInPx = this.HeightInPx,
                ZIndex = this.ZIndex,
                Visible = this.Visible,

                BorderColor = this.BorderColor,
                BorderThickness = this.BorderThickness,
                GridLinesColor = this.GridLinesColor,
                GridLinesThickness = this.GridLinesThickness,
                ColumnsCount = this.ColumnsCount
            };

            foreach (var cw in this.ColumnWidths)
                item.ColumnWidths.Add(cw);

            foreach (var rh in this.RowHeights)
                item.RowHeights.Add(rh);

            return item;
        }

        public List<Rect> CellRects
        {
            get
            {
                return this._cellRects ??
                       (this._cellRects = new List<Rect>(this.Records.SelectMany(record => record.Fields.Select(field =>

                           new Rect(record.PositionXInPx + field.PositionXInPx + field.Item.PositionXInPx,
                                    record.PositionYInPx + field.PositionYInPx + field.Item.PositionYInPx,
                                    field.Item.WidthInPx, field.Item.HeightInPx))).ToList()));
            }
        }

        public DataCollection<TableRecordField> Fields
        {
            get
            {
                return new DataCollection<TableRecordField>(this.Records.SelectMany(record => record.Fields).ToArray());
            }
        }

        public override void Process(IPostProcessor visitor)
        {
            // The records, their fields and the fields' items are post-processed as well
            visitor.PostProcessReportItem(this);
            
            foreach (var record in this.Records)
            {
                record.Process(visitor);

                foreach (var field in record.Fields)
                {
                    field.Process(visitor);
                    field.Item.Process(visitor);
                }
            }
        }

        #region Type Members


        /// <summary>
        /// Provides access to metadata about a specific type.
        /// </summary>
        public static readonly DataType DataTypeInstance = new DataType(
            "Infragistics.Reports.Instance", "Table", DataTypeKind.Instance, typeof(Table), typeof(ReportItem), null,
            (t) => { return new Table(); }, LoadTypeMembers, null);

        private static void LoadTypeMembers(DataType type, DataCollection<DataMember> collection)
        {
            collection.Capacity = 9;
            collection.Add(ColumnsCountProperty);
            collection.Add(ColumnWidthsProperty);
            collection.Add(RowHeightsProperty);
            collection.Add(BorderColorProperty);
            collection.Add(BorderThicknessProperty);
            collection.Add(GridLinesColorProperty);
            collection.Add(GridLinesThicknessProperty);
            collection.Add(RecordsProperty);
            collection.Add(RelatedTableProperty);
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
            writer.WriteInt(ColumnsCountProperty, this._columnsCount);
            if(null != this._columnWidths)
            {
                writer.WriteDataObject(ColumnWidthsProperty, this._columnWidths);
            }
            if(null != this._rowHeights)
            {
                writer.WriteDataObject(RowHeightsProperty, this._rowHeights);
            }

            writer.WriteObject(BorderColorProperty, this._borderColor);
            writer.WriteObject(BorderThicknessProperty, this._borderThickness);
            writer.WriteObject(GridLinesColorProperty, this._gridLinesColor);
            writer.WriteObject(GridLinesThicknessProperty, this._gridLinesThickness);

            if(null != this._records)
            {
                writer.WriteDataObject(RecordsProperty, this._records);
            }
            writer.WriteDataObject(RelatedTableProperty, this._relatedTable);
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
                // props of length 7
                case 7:
                    if(prop == RecordsProperty)
                    {
                        return this.Records;
                    }
                    break;
                // props of length 10
                case 10:
                    if(prop == RowHeightsProperty)
                    {
                        return this.RowHeights;
                    }
                    break;
                // props of length 11
                case 11:
                    if(prop == BorderColorProperty)
                    {
                        return this.BorderColor;
                    }
                    break;
                // props of length 12
                case 12:
                    if(prop == ColumnsCountProperty)
                    {
                        return this.ColumnsCount;
                    }
                    if(prop == ColumnWidthsProperty)
                    {
                        return this.ColumnWidths;
                    }
                    if(prop == RelatedTableProperty)
                    {
                        return this.RelatedTable;
                    }
                    break;
                // props of length 14
                case 14:
                    if(prop == GridLinesColorProperty)
                    {
                        return this.GridLinesColor;
                    }
                    break;
                // props of length 15
                case 15:
                    if(prop == BorderThicknessProperty)
                    {
                        return this.BorderThickness;
                    }
                    break;
                // props of length 18
                case 18:
                    if(prop == GridLinesThicknessProperty)
                    {
                        return this.GridLinesThickness;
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
                // props of length 7
                case 7:
                    if(prop == RecordsProperty)
                    {
                        DataObjectImpl.ThrowCannotSetCollectionProperty("Records");
                    }
                    break;
                // props of length 10
                case 10:
                    if(prop == RowHeightsProperty)
                    {
                        DataObjectImpl.ThrowCannotSetCollectionProperty("RowHeights");
                    }
                    break;
                // props of length 11
                case 11:
                    if(prop == BorderColorProperty)
                    {
                        this.BorderColor = (Color)value;
                        return;
                    }
                    break;
                // props of length 12
                case 12:
                    if(prop == ColumnsCountProperty)
                    {
                        this.ColumnsCount = (int)value;
                        return;
                    }
                    if(prop == ColumnWidthsProperty)
                    {
                        DataObjectImpl.ThrowCannotSetCollectionProperty("ColumnWidths");
                    }
                    if(prop == RelatedTableProperty)
                    {
                        this.RelatedTable = (Infragistics.Reports.Table)value;
                        return;
                    }
                    break;
                // props of length 14
                case 14:
                    if(prop == GridLinesColorProperty)
                    {
                        this.GridLinesColor = (Color)value;
                        return;
                    }
                    break;
                // props of length 15
                case 15:
                    if(prop == BorderThicknessProperty)
                    {
                        this.BorderThickness = (Thickness)value;
                        return;
                    }
                    break;
                // props of length 18
                case 18:
                    if(prop == GridLinesThicknessProperty)
                    {
                        this.GridLinesThickness = (Measure)value;
                        return;
                    }
                    break;
            }

            base.SetValue(prop, value);
        }



        #endregion // Serialization
        #region Properties

        #region ColumnsCount
        /// <summary>
        /// Gets/sets the value of the ColumnsCount property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty ColumnsCountProperty = DataProperty.Create(DataTypeInstance, "ColumnsCount", typeof(int), 0, DataPropertyFlags.None);

        /// <summary>
        /// Gets/sets the <see cref="int"/> value of the ColumnsCount property of <see cref="Table"/>.
        /// </summary>
        public int ColumnsCount
        {
            get
            {
                return this._columnsCount;
            }
            set
            {
                if(this._columnsCount != value)
                {
                    this.SetValue(ColumnsCountProperty, value, null, ref this._columnsCount);
                }
            }
        }
        #endregion // ColumnsCount

        #region ColumnWidths

        /// <summary>
        /// Gets the value of the ColumnWidths property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty ColumnWidthsProperty = DataProperty.Create(DataTypeInstance, "ColumnWidths", typeof(DataCollection<double>), null, DataPropertyFlags.None);

        /// <summary>
        /// Gets the <see cref="DataCollection{Double}"/> value of the ColumnWidths property of <see cref="Table"/>.
        /// </summary>
        public DataCollection<double> ColumnWidths
        {
            get
            {
                if(null == this._columnWidths)
                {
                    this._columnWidths = new DataCollection<double>(this, ColumnWidthsProperty);
                    this.NotifyCollectionCreated(ColumnWidthsProperty, this._columnWidths);
                }

                return this._columnWidths;
            }
        }
        #endregion // ColumnWidths

        #region RowHeights

        /// <summary>
        /// Gets the value of the RowHeights property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty RowHeightsProperty = DataProperty.Create(DataTypeInstance, "RowHeights", typeof(DataCollection<double>), null, DataPropertyFlags.None);

        /// <summary>
        /// Gets the <see cref="DataCollection{Double}"/> value of the RowHeights property of <see cref="Table"/>.
        /// </summary>
        public DataCollection<double> RowHeights
        {
            get
            {
                if(null == this._rowHeights)
                {
                    this._rowHeights = new DataCollection<double>(this, RowHeightsProperty);
                    this.NotifyCollectionCreated(RowHeightsProperty, this._rowHeights);
                }

                return this._rowHeights;
            }
        }
        #endregion // RowHeights

        #region BorderColor
        /// <summary>
        /// Gets/sets the value of the BorderColor property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty BorderColorProperty = DataProperty.Create(DataTypeInstance, "BorderColor", ColorDataType.Instance, default(Color), DataPropertyFlags.None);

        /// <summary>
        /// Gets/sets the <see cref="Color"/> value of the BorderColor property of <see cref="Table"/>.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return this._borderColor;
            }
            set
            {
                if(this._borderColor != value)
                {
                    this.SetValue(BorderColorProperty, value, null, ref this._borderColor);
                }
            }
        }
        #endregion // BorderColor

        #region BorderThickness
        /// <summary>
        /// Gets/sets the value of the BorderThickness property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty BorderThicknessProperty = DataProperty.Create(DataTypeInstance, "BorderThickness", ThicknessDataType.Instance, default(Thickness), DataPropertyFlags.None);

        /// <summary>
        /// Gets/sets the <see cref="Thickness"/> value of the BorderThickness property of <see cref="Table"/>.
        /// </summary>
        public Thickness BorderThickness
        {
            get
            {
                return this._borderThickness;
            }
            set
            {
                if(this._borderThickness != value)
                {
                    this.SetValue(BorderThicknessProperty, value, null, ref this._borderThickness);
                }
            }
        }
        #endregion // BorderThickness

        #region GridLinesColor
        /// <summary>
        /// Gets/sets the value of the GridLinesColor property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty GridLinesColorProperty = DataProperty.Create(DataTypeInstance, "GridLinesColor", ColorDataType.Instance, default(Color), DataPropertyFlags.None);

        /// <summary>
        /// Gets/sets the <see cref="Color"/> value of the GridLinesColor property of <see cref="Table"/>.
        /// </summary>
        public Color GridLinesColor
        {
            get
            {
                return this._gridLinesColor;
            }
            set
            {
                if(this._gridLinesColor != value)
                {
                    this.SetValue(GridLinesColorProperty, value, null, ref this._gridLinesColor);
                }
            }
        }
        #endregion // GridLinesColor

        #region GridLinesThickness
        /// <summary>
        /// Gets/sets the value of the GridLinesThickness property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty GridLinesThicknessProperty = DataProperty.Create(DataTypeInstance, "GridLinesThickness", MeasureDataType.Instance, default(Measure), DataPropertyFlags.None);

        /// <summary>
        /// Gets/sets the <see cref="Measure"/> value of the GridLinesThickness property of <see cref="Table"/>.
        /// </summary>
        public Measure GridLinesThickness
        {
            get
            {
                return this._gridLinesThickness;
            }
            set
            {
                if(this._gridLinesThickness != value)
                {
                    this.SetValue(GridLinesThicknessProperty, value, null, ref this._gridLinesThickness);
                }
            }
        }
        #endregion // GridLinesThickness

        #region Records

        /// <summary>
        /// Gets the value of the Records property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty RecordsProperty = DataProperty.Create(DataTypeInstance, "Records", typeof(DataCollection<TableRecord>), null, DataPropertyFlags.None);

        /// <summary>
        /// Gets the <see cref="DataCollection{TableRecord}"/> value of the Records property of <see cref="Table"/>.
        /// </summary>
        public DataCollection<TableRecord> Records
        {
            get
            {
                if(null == this._records)
                {
                    this._records = new DataCollection<TableRecord>(this, RecordsProperty);
                    this.NotifyCollectionCreated(RecordsProperty, this._records);
                }

                return this._records;
            }
        }
        #endregion // Records

        #region RelatedTable
        /// <summary>
        /// Gets/sets the value of the RelatedTable property of <see cref="Table"/>
        /// </summary>
        public static readonly DataProperty RelatedTableProperty = DataProperty.Create(DataTypeInstance, "RelatedTable", typeof(Infragistics.Reports.Table), null, DataPropertyFlags.PersistWithParent | DataPropertyFlags.NonNullable);

        /// <summary>
        /// Gets/sets the <see cref="Infragistics.Reports.Table"/> value of the RelatedTable property of <see cref="Table"/>.
        /// </summary>
        public Infragistics.Reports.Table RelatedTable
        {
            get
            {
                return this._relatedTable;
            }
            set
            {
                if(this._relatedTable != value)
                {
                    this.SetDataObjectValue(RelatedTableProperty, value, null, ref this._relatedTable);
                }
            }
        }
        #endregion // RelatedTable
        #endregion // Properties
    }

    #endregion // Table

}
