// Stand-in for the Infragistics WPF editors (v12.2), written from this project's calls: ValueConstraint
// (MinInclusive / MaxInclusive) and a numeric editor that takes only numbers inside its constraint.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    /// <summary>Limits of an editor's value; a null bound does not limit.</summary>
    public class ValueConstraint
    {
        public object MinInclusive { get; set; }

        public object MaxInclusive { get; set; }

        public bool Allows(double value)
        {
            return (this.MinInclusive == null || value >= Convert.ToDouble(this.MinInclusive, CultureInfo.InvariantCulture))
                && (this.MaxInclusive == null || value <= Convert.ToDouble(this.MaxInclusive, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>A text box for a number: Value is updated only by text that parses and meets ValueConstraint.</summary>
    public class XamNumericEditor : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(XamNumericEditor),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((XamNumericEditor)d).ShowValue()));

        public static readonly DependencyProperty ValueConstraintProperty = DependencyProperty.Register(
            "ValueConstraint", typeof(ValueConstraint), typeof(XamNumericEditor), new PropertyMetadata(null));

        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public ValueConstraint ValueConstraint
        {
            get { return (ValueConstraint)this.GetValue(ValueConstraintProperty); }
            set { this.SetValue(ValueConstraintProperty, value); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ShowValue();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            double value;
            if (double.TryParse(this.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                && (this.ValueConstraint == null || this.ValueConstraint.Allows(value)))
            {
                this.Value = value;
            }
            this.ShowValue();
        }

        private void ShowValue()
        {
            this.Text = this.Value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
