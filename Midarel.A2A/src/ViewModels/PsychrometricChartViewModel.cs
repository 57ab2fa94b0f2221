using System;
using System.ComponentModel;
using Microsoft.Practices.Prism.ViewModel;
using Midarel.A2A.Calculater;
using Midarel.A2A.Models;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// 湿度図のViewModel: relative-humidity curves (10 % to 100 %) over the dry-bulb range, and the
    /// outdoor, return and supply air states of the selection. Temperatures are in the display unit,
    /// absolute humidity in g/kg(DA).
    /// </summary>
    public class PsychrometricChartViewModel : NotificationObject
    {
        /// <summary>
        /// Dry-bulb range of the chart (℃).
        /// </summary>
        private const int MinTemperature = -10;
        private const int MaxTemperature = 50;

        private ISelectionSettings settings;
        private IUserSetting userSetting;

        public PsychrometricChartViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;

            this.settings.PropertyChanged += this.OnSettingsPropertyChanged;
            this.settings.Selection.PropertyChanged += this.OnSelectionPropertyChanged;
        }

        /// <summary>
        /// 画像生成用のチャートか
        /// </summary>
        public bool IsMakeChartImage { get; set; }

        /// <summary>
        /// 相対湿度曲線
        /// </summary>
        public PsychrometricDataCollection ChartData
        {
            get
            {
                var psychrometrics = new PsychrometricCalculater(this.userSetting);
                var converter = new ConvertCalculater(this.userSetting);
                Func<double, double, double> humidity = (t, rh) => psychrometrics.GetAbsoluteHumidityFromRelativeHumidity(t, rh) * 1000;
                var source = new PsychrometricDataCollection();
                for (int t = MinTemperature; t <= MaxTemperature; t++)
                {
                    source.Add(new PsychrometricDataPoint
                        {
                            DryBulbTemperature = converter.TemperatureFromC(t),
                            AbsoluteHumidity10 = humidity(t, 10),
                            AbsoluteHumidity20 = humidity(t, 20),
                            AbsoluteHumidity30 = humidity(t, 30),
                            AbsoluteHumidity40 = humidity(t, 40),
                            AbsoluteHumidity50 = humidity(t, 50),
                            AbsoluteHumidity60 = humidity(t, 60),
                            AbsoluteHumidity70 = humidity(t, 70),
                            AbsoluteHumidity80 = humidity(t, 80),
                            AbsoluteHumidity90 = humidity(t, 90),
                            AbsoluteHumidity100 = humidity(t, 100),
                        });
                }
                return source;
            }
        }

        /// <summary>
        /// 外気 (OA)、還気 (RA)、給気 (SA) の状態点. The supply air leaves the exchanger at the outdoor
        /// temperature moved toward the return by the sensible efficiency, and the outdoor enthalpy moved
        /// toward the return by the enthalpy efficiency of the season (heating when return air is at least
        /// as warm as outdoor air).
        /// </summary>
        public ChartDataCollection StatePoints
        {
            get
            {
                var psychrometrics = new PsychrometricCalculater(this.userSetting);
                var selectionViewModel = new SelectionViewModel(this.settings, this.userSetting);
                var data = this.settings.Selection;

                double outdoorEnthalpy = psychrometrics.GetMoistAirEnthalpyFromRelativeHumidity(data.OutdoorAirDryBulbTemperature, data.OutdoorAirRelativeHumidity);
                double returnEnthalpy = psychrometrics.GetMoistAirEnthalpyFromRelativeHumidity(data.ReturnAirDryBulbTemperature, data.ReturnAirRelativeHumidity);
                double enthalpyEfficiency = data.ReturnAirDryBulbTemperature >= data.OutdoorAirDryBulbTemperature
                    ? selectionViewModel.EnthalpyExchangerEfficiencyHeating
                    : selectionViewModel.EnthalpyExchangerEfficiencyCooling;
                double supplyTemperature = data.OutdoorAirDryBulbTemperature
                    + (data.ReturnAirDryBulbTemperature - data.OutdoorAirDryBulbTemperature) * selectionViewModel.HeatExchangerEfficiency / 100;
                double supplyEnthalpy = outdoorEnthalpy + (returnEnthalpy - outdoorEnthalpy) * enthalpyEfficiency / 100;

                var source = new ChartDataCollection();
                source.Add(this.MakePoint("OA", data.OutdoorAirDryBulbTemperature,
                    psychrometrics.GetAbsoluteHumidityFromRelativeHumidity(data.OutdoorAirDryBulbTemperature, data.OutdoorAirRelativeHumidity)));
                source.Add(this.MakePoint("RA", data.ReturnAirDryBulbTemperature,
                    psychrometrics.GetAbsoluteHumidityFromRelativeHumidity(data.ReturnAirDryBulbTemperature, data.ReturnAirRelativeHumidity)));
                source.Add(this.MakePoint("SA", supplyTemperature,
                    psychrometrics.GetAbsoluteHumidityFromEnthalpy(supplyTemperature, supplyEnthalpy)));
                return source;
            }
        }

        private ChartDataPoint MakePoint(string name, double temperature, double humidity)
        {
            var converter = new ConvertCalculater(this.userSetting);
            double display = converter.TemperatureFromC(temperature);
            return new ChartDataPoint
                {
                    DryBulbTemperature = display,
                    Point = humidity * 1000,
                    ToolTipTemperature = string.Format("{0} {1:0.0} / {2:0.0} g/kg", name, display, humidity * 1000),
                };
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "DeletePropertyChanged")
            {
                this.settings.Selection.PropertyChanged -= this.OnSelectionPropertyChanged;
            }
            else if (args.PropertyName == "UpdateSetting")
            {
                this.settings.Selection.PropertyChanged += this.OnSelectionPropertyChanged;
                this.RaisePropertyChanged(string.Empty);
            }
        }

        private void OnSelectionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaisePropertyChanged(() => this.StatePoints);
        }
    }
}
