// Stand-in for the Infragistics report core (namespace Infragistics.Models.Data), written from this
// project's calls: the data-model runtime the generated classes of Infragistics.Reports rest on. Not the vendor's code.
namespace Infragistics.Models.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using Infragistics.Models.Data.Serialization;

    public enum DataTypeKind
    {
        Object,
        Instance
    }

    [Flags]
    public enum DataPropertyFlags
    {
        None = 0,
        NonCoreMember = 1,
        DataObject = 2,
        NonNullable = 4,
        NullableBackingField = 8,
        PersistWithParent = 16
    }

    /// <summary>
    /// Metadata of a data-model type; its members are loaded on first use, after the static
    /// property fields of the type are set.
    /// </summary>
    public class DataType
    {
        private readonly Func<DataType, object> factory;
        private readonly Action<DataType, DataCollection<DataMember>> loadMembers;
        private DataCollection<DataMember> members;

        public DataType(string ns, string name, DataTypeKind kind, Type type, Type baseType, Type[] derivedTypes,
            Func<DataType, object> factory, Action<DataType, DataCollection<DataMember>> loadMembers, object serializer)
        {
            this.Namespace = ns;
            this.Name = name;
            this.Kind = kind;
            this.Type = type;
            this.BaseType = baseType;
            this.factory = factory;
            this.loadMembers = loadMembers;
        }

        public string Namespace { get; private set; }
        public string Name { get; private set; }
        public DataTypeKind Kind { get; private set; }
        public Type Type { get; private set; }
        public Type BaseType { get; private set; }
        public int Flags { get; protected set; }

        public DataCollection<DataMember> Members
        {
            get
            {
                if (this.members == null)
                {
                    var loaded = new DataCollection<DataMember>(null, null);
                    if (this.loadMembers != null)
                        this.loadMembers(this, loaded);
                    this.members = loaded;
                }
                return this.members;
            }
        }

        public object CreateInstance()
        {
            return this.factory == null ? null : this.factory(this);
        }
    }

    /// <summary>Data type of a value type (colour, thickness, measure).</summary>
    public abstract class ValueDataType : DataType
    {
        protected ValueDataType(string name, Type type)
            : base("Infragistics.Models.Data", name, DataTypeKind.Object, type, null, null, null, null, null)
        {
        }
    }

    /// <summary>Data type of an enumeration; Flags tells a flags enum (1) from a plain one (0).</summary>
    public abstract class EnumDataType : DataType
    {
        protected EnumDataType(Type type)
            : base("Infragistics.Models.Data", type.Name, DataTypeKind.Object, type, null, null, null, null, null)
        {
            this.Flags = type.IsDefined(typeof(FlagsAttribute), false) ? 1 : 0;
        }
    }

    public sealed class ColorDataType : ValueDataType
    {
        public static readonly ColorDataType Instance = new ColorDataType();
        private ColorDataType() : base("Color", typeof(Color)) { }
    }

    public sealed class ThicknessDataType : ValueDataType
    {
        public static readonly ThicknessDataType Instance = new ThicknessDataType();
        private ThicknessDataType() : base("Thickness", typeof(Thickness)) { }
    }

    public sealed class MeasureDataType : ValueDataType
    {
        public static readonly MeasureDataType Instance = new MeasureDataType();
        private MeasureDataType() : base("Measure", typeof(Measure)) { }
    }

    public sealed class FontStyleDataType : EnumDataType
    {
        public static readonly FontStyleDataType Instance = new FontStyleDataType();
        private FontStyleDataType() : base(typeof(FontStyle)) { }
    }

    public sealed class FontWeightDataType : EnumDataType
    {
        public static readonly FontWeightDataType Instance = new FontWeightDataType();
        private FontWeightDataType() : base(typeof(FontWeight)) { }
    }

    public sealed class TextDecorationDataType : EnumDataType
    {
        public static readonly TextDecorationDataType Instance = new TextDecorationDataType();
        private TextDecorationDataType() : base(typeof(TextDecoration)) { }
    }

    public sealed class VerticalAlignDataType : EnumDataType
    {
        public static readonly VerticalAlignDataType Instance = new VerticalAlignDataType();
        private VerticalAlignDataType() : base(typeof(VerticalAlign)) { }
    }

    public sealed class TextAlignDataType : EnumDataType
    {
        public static readonly TextAlignDataType Instance = new TextAlignDataType();
        private TextAlignDataType() : base(typeof(TextAlign)) { }
    }

    public class DataMember
    {
        public string Name { get; protected set; }
        public DataType DeclaringType { get; protected set; }
    }

    public class DataProperty : DataMember
    {
        public object PropertyType { get; private set; }
        public object DefaultValue { get; private set; }
        public DataPropertyFlags Flags { get; private set; }

        public static DataProperty Create(DataType declaringType, string name, object type, object defaultValue, DataPropertyFlags flags)
        {
            return new DataProperty { DeclaringType = declaringType, Name = name, PropertyType = type, DefaultValue = defaultValue, Flags = flags };
        }
    }

    /// <summary>
    /// Base of every data-model object: keeps the parent link and lets a writer read the values.
    /// </summary>
    public abstract class DataObject
    {
        public DataObject Parent { get; internal set; }

        public virtual DataType GetDataType()
        {
            return null;
        }

        public void Write(IDataPropertyWriter writer)
        {
            this.WriteValues(writer);
        }

        protected virtual void WriteValues(IDataPropertyWriter writer)
        {
        }

        protected virtual object GetValue(DataProperty prop, bool createDefaultInstance)
        {
            throw new ArgumentException("Unknown property: " + prop.Name);
        }

        protected virtual void SetValue(DataProperty prop, object value)
        {
            throw new ArgumentException("Unknown property: " + prop.Name);
        }

        protected virtual void Reset(DataProperty prop)
        {
        }

        protected virtual bool HasDefaultValue(DataProperty prop)
        {
            return false;
        }

        protected void SetValue<T>(DataProperty prop, T value, Action<T, T> changed, ref T field)
        {
            DataObjectImpl.SetValue(this, prop, value, changed, ref field);
        }

        protected void SetDataObjectValue<T>(DataProperty prop, T value, Action<T, T> changed, ref T field) where T : DataObject
        {
            DataObjectImpl.SetDataObjectValue(this, prop, value, changed, ref field);
        }

        protected void NotifyCollectionCreated(DataProperty prop, object collection)
        {
        }
    }

    public static class DataObjectImpl
    {
        public static void SetValue<T>(DataObject owner, DataProperty prop, T value, Action<T, T> changed, ref T field)
        {
            T old = field;
            field = value;
            if (changed != null)
                changed(old, value);
        }

        public static void SetDataObjectValue<T>(DataObject owner, DataProperty prop, T value, Action<T, T> changed, ref T field) where T : DataObject
        {
            // A definition object shared with its definition tree (PersistWithParent) keeps its own parent.
            if (value != null && value.Parent == null && (prop.Flags & DataPropertyFlags.PersistWithParent) == 0)
                value.Parent = owner;
            SetValue(owner, prop, value, changed, ref field);
        }

        public static void Reset<T>(DataProperty prop, DataObject owner, ref T? field) where T : struct
        {
            field = null;
        }

        public static void ValidateStringValue(string value, string propertyName)
        {
            if (value == null)
                throw new ArgumentNullException(propertyName);
        }

        public static void ThrowCannotSetCollectionProperty(string propertyName)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The collection property '{0}' cannot be set.", propertyName));
        }
    }

    /// <summary>A list owned by a data object; data objects added to it get the owner as parent.</summary>
    public class DataCollection<T> : Collection<T>
    {
        private readonly DataObject owner;

        public DataCollection(DataObject owner, DataProperty property)
            : base(new List<T>())
        {
            this.owner = owner;
            this.Property = property;
        }

        public DataCollection(T[] items)
            : base(new List<T>(items))
        {
        }

        public DataProperty Property { get; private set; }

        public int Capacity
        {
            get { return ((List<T>)this.Items).Capacity; }
            set { ((List<T>)this.Items).Capacity = value; }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                this.Add(item);
        }

        public int RemoveWhere(Predicate<T> match)
        {
            int removed = 0;
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (match(this[i]))
                {
                    this.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (var item in new List<T>(items))
                this.Remove(item);
        }

        protected override void InsertItem(int index, T item)
        {
            var dataObject = item as DataObject;
            if (dataObject != null && this.owner != null && dataObject.Parent == null)
                dataObject.Parent = this.owner;
            base.InsertItem(index, item);
        }
    }

    public struct Color : IEquatable<Color>
    {
        public Color(byte a, byte r, byte g, byte b)
            : this()
        {
            this.A = a;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public bool Equals(Color other) { return A == other.A && R == other.R && G == other.G && B == other.B; }
        public override bool Equals(object obj) { return obj is Color && Equals((Color)obj); }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }
    }

    /// <summary>A length kept in pixels (96 per inch).</summary>
    public struct Measure : IEquatable<Measure>
    {
        public Measure(double pixels)
            : this()
        {
            this.Value = pixels;
        }

        public double Value { get; private set; }
        public double InPixels { get { return this.Value; } }
        public double InPoints { get { return this.Value * 72.0 / 96.0; } }

        public static Measure FromPoints(double points) { return new Measure(points * 96.0 / 72.0); }

        public bool Equals(Measure other) { return Value.Equals(other.Value); }
        public override bool Equals(object obj) { return obj is Measure && Equals((Measure)obj); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public static bool operator ==(Measure a, Measure b) { return a.Equals(b); }
        public static bool operator !=(Measure a, Measure b) { return !a.Equals(b); }
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(Measure left, Measure top, Measure right, Measure bottom)
            : this()
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public Measure Left { get; private set; }
        public Measure Top { get; private set; }
        public Measure Right { get; private set; }
        public Measure Bottom { get; private set; }

        public bool Equals(Thickness o) { return Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom; }
        public override bool Equals(object obj) { return obj is Thickness && Equals((Thickness)obj); }
        public override int GetHashCode() { return Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode(); }
        public static bool operator ==(Thickness a, Thickness b) { return a.Equals(b); }
        public static bool operator !=(Thickness a, Thickness b) { return !a.Equals(b); }
    }

    public enum FontStyle { fsNormal, Italic }

    public enum FontWeight { wNormal, Bold }

    public enum TextDecoration { dtNone, Underline }

    public enum VerticalAlign { vaTop, vaMiddle, vaBottom }

    public enum TextAlign { taLeft, taCenter, taRight }

    public enum CalendarType { Gregorian }

    public class Language
    {
        public Language(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    public interface ILocalizableItem
    {
        Language Language { get; set; }
        CalendarType Calendar { get; set; }
    }
}

namespace Infragistics.Models.Data.Serialization
{
    using System;
    using System.IO;

    public interface IDataPropertyWriter
    {
        void WriteString(DataProperty prop, string value);
        void WriteObject(DataProperty prop, object value);
        void WriteEnum(DataProperty prop, int value, int flags);
        void WriteDataObject(DataProperty prop, object value);
        void WriteBool(DataProperty prop, bool value);
        void WriteDouble(DataProperty prop, double value);
        void WriteInt(DataProperty prop, int value);
    }

    public enum DataXmlFormat
    {
        Xml
    }

    public class DataXmlReaderSettings
    {
        public DataXmlReaderSettings(DataXmlFormat format)
        {
            this.Format = format;
        }

        public DataXmlFormat Format { get; private set; }
    }

    /// <summary>The report definition reader is part of the core this stand-in leaves out.</summary>
    public static class DataXmlReader
    {
        public static T Load<T>(TextReader reader, DataXmlReaderSettings settings)
        {
            throw new NotSupportedException("Reading a report definition needs the report core, which this stand-in leaves out.");
        }
    }
}
