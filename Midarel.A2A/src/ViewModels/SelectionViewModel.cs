using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.Prism.ViewModel;
using Midarel.A2A.Models;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// 機器選定のViewModel: the conditions entered, the models that can serve them, and the real
    /// airflow and efficiencies of the model picked. Every figure is read from the settings when asked.
    /// </summary>
    public class SelectionViewModel : NotificationObject
    {
        /// <summary>
        /// Fan speeds in the order offered, with the option that enables each.
        /// </summary>
        private static readonly FanSpeedTypes[] FanSpeeds = { FanSpeedTypes.ExtraHigh, FanSpeedTypes.High, FanSpeedTypes.Low };

        private ISelectionSettings settings;
        private IUserSetting userSetting;

        public SelectionViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;

            this.settings.PropertyChanged += this.OnSettingsPropertyChanged;
            this.settings.Selection.PropertyChanged += this.OnSelectionPropertyChanged;
        }

        /// <summary>
        /// 選定条件
        /// </summary>
        public SelectionData Selection
        {
            get { return this.settings.Selection; }
        }

        /// <summary>
        /// 周波数、電源の一覧
        /// </summary>
        public IEnumerable<FrequencyTypes> FrequencyList
        {
            get { return Enum.GetValues(typeof(FrequencyTypes)).Cast<FrequencyTypes>().Where(f => f != FrequencyTypes.None); }
        }

        /// <summary>
        /// 選定可能な型式: each model in use (ModelAll, or its IsUsed option) at each fan speed the
        /// options enable, with the number of units whose real airflow at the outdoor external static
        /// pressure covers the total supply air (at least one).
        /// </summary>
        public SelectModelCollection SelectModelList
        {
            get
            {
                var list = new SelectModelCollection();
                var options = this.settings.Options;
                var selection = this.settings.Selection;
                if (this.userSetting.ModelSpecifications == null)
                {
                    return list;
                }
                foreach (ModelSpecification spec in this.userSetting.ModelSpecifications)
                {
                    ModelSetting modelSetting = options.ModelList.GetModelSetting(spec.ID);
                    if (!options.ModelAll && (modelSetting == null || !modelSetting.IsUsed))
                    {
                        continue;
                    }
                    foreach (FanSpeedTypes fanSpeed in FanSpeeds)
                    {
                        if (!this.IsFanSpeedUsed(fanSpeed))
                        {
                            continue;
                        }
                        ModelAirflow airflow = spec.GetModelAirFlow(selection.Frequency, fanSpeed);
                        double perUnit = airflow == null ? 0 : airflow.GetRealAirVolume(selection.OutdoorAirExternalStaticPressure);
                        if (perUnit <= 0)
                        {
                            continue;
                        }
                        list.Add(new SelectModelData
                            {
                                ModelID = spec.ID,
                                ModelName = spec.Name,
                                FanSpeed = fanSpeed,
                                Units = Math.Max(1, (int)Math.Ceiling(selection.TotalSupplyAir / perUnit))
                            });
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 実風量 (m3/h): real airflow of one unit of the model picked times its number of units; 0 with no model.
        /// </summary>
        public double RealAirVolume
        {
            get
            {
                var model = this.settings.Selection.SelectModel;
                ModelAirflow airflow = this.GetSelectModelAirflow();
                return airflow == null ? 0 : airflow.GetRealAirVolume(this.settings.Selection.OutdoorAirExternalStaticPressure) * model.Units;
            }
        }

        /// <summary>
        /// 顕熱交換効率 (%)
        /// </summary>
        public double HeatExchangerEfficiency
        {
            get { return this.GetEfficiency((spec, esp, frequency, fanSpeed) => spec.GetHeatExchangerEfficiency(esp, frequency, fanSpeed)); }
        }

        /// <summary>
        /// 全熱交換効率・暖房 (%)
        /// </summary>
        public double EnthalpyExchangerEfficiencyHeating
        {
            get { return this.GetEfficiency((spec, esp, frequency, fanSpeed) => spec.GetEnthalpyExchangerEfficiencyHeating(esp, frequency, fanSpeed)); }
        }

        /// <summary>
        /// 全熱交換効率・冷房 (%)
        /// </summary>
        public double EnthalpyExchangerEfficiencyCooling
        {
            get { return this.GetEfficiency((spec, esp, frequency, fanSpeed) => spec.GetEnthalpyExchangerEfficiencyCooling(esp, frequency, fanSpeed)); }
        }

        private bool IsFanSpeedUsed(FanSpeedTypes fanSpeed)
        {
            var options = this.settings.Options;
            switch (fanSpeed)
            {
                case FanSpeedTypes.ExtraHigh:
                    return options.FanSpeedExtraHigh;
                case FanSpeedTypes.High:
                    return options.FanSpeedHigh;
                default:
                    return options.FanSpeedLow;
            }
        }

        private ModelAirflow GetSelectModelAirflow()
        {
            var model = this.settings.Selection.SelectModel;
            if (model == null || this.userSetting.ModelSpecifications == null)
            {
                return null;
            }
            return this.userSetting.ModelSpecifications.GetSelectModelAirflow(model.ModelID, this.settings.Selection.Frequency, model.FanSpeed);
        }

        private double GetEfficiency(Func<ModelSpecification, int, FrequencyTypes, FanSpeedTypes, double> efficiency)
        {
            var model = this.settings.Selection.SelectModel;
            if (model == null || this.userSetting.ModelSpecifications == null)
            {
                return 0;
            }
            ModelSpecification spec = this.userSetting.ModelSpecifications.GetSelectModel(model.ModelID);
            return spec == null ? 0 : efficiency(spec, this.settings.Selection.OutdoorAirExternalStaticPressure, this.settings.Selection.Frequency, model.FanSpeed);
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
                // The whole selection changed: every property is read again.
                this.RaisePropertyChanged(string.Empty);
            }
        }

        private void OnSelectionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != "SelectModel")
            {
                this.RaisePropertyChanged(() => this.SelectModelList);
            }
            this.RaisePropertyChanged(() => this.RealAirVolume);
            this.RaisePropertyChanged(() => this.HeatExchangerEfficiency);
            this.RaisePropertyChanged(() => this.EnthalpyExchangerEfficiencyHeating);
            this.RaisePropertyChanged(() => this.EnthalpyExchangerEfficiencyCooling);
        }
    }
}
