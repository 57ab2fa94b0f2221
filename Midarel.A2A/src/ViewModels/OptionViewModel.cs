/*
 * View model for the options dialog that edits the OptionSetting held by settings.Options. It
 * covers language, temperature, airflow and enthalpy units, fan speeds, which models are used, and
 * how derived prices follow each model's air-to-air price. Each unit pair is exposed as two
 * booleans over one enum. Unit changes are mirrored into userSetting.PsychrometricSetting. A
 * single handler listens to the options object and to every ModelSetting in its list. That handler
 * sets a local change flag and raises the dependent properties. When the settings report
 * "DeletePropertyChanged" and then "UpdateSettingOption", the view model detaches from the old
 * options. It then adopts the new ones, reconciles their model list with
 * userSetting.ModelSpecifications, re-subscribes, and re-raises every bound property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using CommonServiceLocator;
using Unity;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Midarel.A2A.Common;
using Midarel.A2A.Models;
using Midarel.A2A.Infrastructure;
using Midarel.A2A.Infrastructure.Behaviors;
using Midarel.A2A.Properties;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Midarel.A2A.ViewModels
{
    /// <summary>
    /// 操作
    /// </summary>
    public class OptionViewModel : NotificationObject
    {
        #region 字段
        /// <summary>
        /// 选择申请书数据上下文.
        /// </summary>
        private ISelectionSettings settings;

        /// <summary>
        /// 用户设置数据对象数据上下文.
        /// </summary>
        private IUserSetting userSetting;

        /// <summary>
        /// 当前数据上下文.
        /// </summary>
        private OptionSetting optionSetting;

        /// <summary>
        /// 对象是否有更改.
        /// </summary>
        private Boolean hasLocalChanges;
        #endregion

        #region 构造
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="settings">申请数据上下文</param>
        /// <param name="userSetting">用户数据上下文</param>
        public OptionViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            this.settings = settings;
            this.userSetting = userSetting;
            // The OptionSetting reference is cached here. It is replaced only in the
            // "UpdateSettingOption" branch of OnSettingsPropertyChanged.
            this.optionSetting = this.settings.Options;
           
            this.settings.PropertyChanged += new PropertyChangedEventHandler(OnSettingsPropertyChanged);
            this.optionSetting.PropertyChanged += new PropertyChangedEventHandler(OnOptionPropertyChanged);

            //创建Model事件
            foreach (ModelSetting modelSpecification in this.optionSetting.ModelList)
            {
                // Model rows share the options handler, so their property names, such as "IsUsed"
                // and the price names, are dispatched in the same if-chain.
                modelSpecification.PropertyChanged += new PropertyChangedEventHandler(OnOptionPropertyChanged);
            }
        }
        #endregion
        
        #region 属性

        /// <summary>
        /// 语言列表.
        /// </summary>
        public IDictionary<LanguageTypes, string> LanguageList
        {
            get
            {
                // A new dictionary is built on every read; it holds every LanguageTypes value, the
                // default English included, so LanguageGet finds the stored language.
                return new Dictionary<LanguageTypes, String> { { LanguageTypes.Japanese, Properties.Resources.OptionView_OptionLanguageComboBox1 }, { LanguageTypes.English, Properties.Resources.OptionView_OptionLanguageComboBox2 } };  
            }
        }

        /// <summary>
        /// 所设置的语言.
        /// </summary>
        public LanguageTypes Language
        {
            set
            {
                // The culture is switched before the value is stored, so any "Language"
                // notification from the options object is handled under the new culture. The
                // property has no getter; the view reads the current choice through LanguageGet.
                this.ChangeViewLanguage(value);
                this.optionSetting.Language = value;
            }
        }

        

        /// <summary>
        /// 选择项目语言.
        /// </summary>
        public KeyValuePair<LanguageTypes, String> LanguageGet
        {
            get
            {
                // The stored language is looked up in LanguageList. A value missing from that
                // dictionary throws KeyNotFoundException.
                return new KeyValuePair<LanguageTypes, String>(this.optionSetting.Language, LanguageList[this.optionSetting.Language]);
            }
        }

        /// <summary>
        /// 摄氏温度.
        /// </summary>
        public bool TemperatureCelsius
        {
            get
            {
                return (UnitTemperatureTypes.Celsius == this.optionSetting.UnitTemperature);
            }
            set
            {
                // A false assignment is ignored. When the view checks Fahrenheit, its true value
                // sets the enum, and the Celsius false assignment changes nothing. Both getters
                // read one enum, so at most one of the pair is true.
                if (value)
                {
                    this.userSetting.PsychrometricSetting.UnitTemperature = UnitTemperatureTypes.Celsius;
                    this.optionSetting.UnitTemperature = UnitTemperatureTypes.Celsius;
                }
            }
        }

        /// <summary>
        /// 华氏温度.
        /// </summary>
        public bool TemperatureFahrenheit
        {
            get
            {
                return (UnitTemperatureTypes.Fahrenheit == this.optionSetting.UnitTemperature);
            }
            set
            {
                if (value)
                {
                    this.userSetting.PsychrometricSetting.UnitTemperature = UnitTemperatureTypes.Fahrenheit;
                    this.optionSetting.UnitTemperature = UnitTemperatureTypes.Fahrenheit;
                }
            }
        }

        /// <summary>
        /// 公制风量.
        /// </summary>
        public bool AirflowMeter
        {
           
            get
            {
                // This follows the same scheme as the temperature pair. Only a true value writes
                // UnitAirflow, and the psychrometric settings are updated before the options
                // object.
                return (UnitAirAlowTypes.Meter == this.optionSetting.UnitAirflow);
            }
            set
            {
                if (value)
                {
                    this.userSetting.PsychrometricSetting.UnitAirflow = UnitAirAlowTypes.Meter;
                    this.optionSetting.UnitAirflow = UnitAirAlowTypes.Meter;
                }
            }
        }

        /// <summary>
        /// 英制风量.
        /// </summary>
        public bool AirflowFeet
        {
            get
            {
                return (UnitAirAlowTypes.Feet == this.optionSetting.UnitAirflow);
            }
            set
            {
                if (value)
                {
                    this.userSetting.PsychrometricSetting.UnitAirflow = UnitAirAlowTypes.Feet;
                    this.optionSetting.UnitAirflow = UnitAirAlowTypes.Feet;
                }
            }
        }

        /// <summary>
        /// 公制热量.
        /// </summary>
        public bool EnthalpyKJ
        {
            get
            {
                return (UnitEnthalpyTypes.KJ == this.optionSetting.UnitEnthalpy);
            }
            set
            {
                if (value)
                {
                    // For enthalpy, as for the other units, the psychrometric setting is written
                    // first and then the options value.
                    this.userSetting.PsychrometricSetting.UnitEnthalpy = UnitEnthalpyTypes.KJ;
                    this.optionSetting.UnitEnthalpy = UnitEnthalpyTypes.KJ;
                }
            }
        }
        /// <summary>
        /// 英制热量.
        /// </summary>
        public bool EnthalpyBTU 
        {
            get
            {
                return (UnitEnthalpyTypes.BTU == this.optionSetting.UnitEnthalpy);
            }
            set
            {
                if (value)
                {
                    this.userSetting.PsychrometricSetting.UnitEnthalpy = UnitEnthalpyTypes.BTU;
                    this.optionSetting.UnitEnthalpy = UnitEnthalpyTypes.BTU;
                }
            }
        }

        /// <summary>
        /// Extra High风速.
        /// </summary>
        public bool FanSpeedExtraHigh 
        {
            get
            {
                // Fan speed flags are passed straight through. Their notifications come from the
                // options object, and the handler then also refreshes TargetModelList.
                return this.optionSetting.FanSpeedExtraHigh;
            }
            set
            {
                this.optionSetting.FanSpeedExtraHigh = value;
            }
        }

        /// <summary>
        /// High风速.
        /// </summary>
        public bool FanSpeedHigh 
        {
            get
            {
                return this.optionSetting.FanSpeedHigh;
            }
            set
            {
                this.optionSetting.FanSpeedHigh = value;
            }
        }

        /// <summary>
        ///Low风速.
        /// </summary>
        public bool FanSpeedLow 
        {
            get
            {
                return this.optionSetting.FanSpeedLow;
            }
            set
            {
                this.optionSetting.FanSpeedLow = value;
            }
        }

        /// <summary>
        /// 全部.
        /// </summary>
        public bool ModelAll
        {
            get
            {
                return this.optionSetting.ModelAll;
            }
            set
            {
                this.optionSetting.ModelAll = value;
                // Turning ModelAll on marks every model as used. Turning it off leaves each IsUsed
                // value as it was. ModelUsedEnabled then re-enables the per-row check boxes.
                if(value)
                {
                    foreach (ModelSetting modelSpecification in this.optionSetting.ModelList)
                    {
                        modelSpecification.IsUsed = value;
                    }
                }
            }
        }

        /// <summary>
        /// 换气扇标题.
        /// </summary>
        public string ContentTitle
        {
            get
            {
                // This is read from resources on every get. The "Language" and
                // "UpdateSettingOption" branches raise it again so the title follows the new
                // culture.
                return Properties.Resources.OptionView_OptionContentTitle;
            }
        }

        /// <summary>
        /// 换气扇-价格.
        /// </summary>
        public bool ModelExchangerDefaultCheck
        {
            get
            {
                return this.optionSetting.ModelExchangerDefaultCheck;
            }
            set
            {
                this.optionSetting.ModelExchangerDefaultCheck = value;
                // When the default check is on, the sensible heat exchanger price is recomputed
                // for every model. Turning the check off keeps the prices that were last computed.
                this.DefaultPriceChanged(true);
            }
        }
        /// <summary>
        /// 换气扇-价格-默认值.
        /// </summary>
        public double ModelExchangerDefaultValue 
        { 
            get
            {
                return this.optionSetting.ModelExchangerDefaultValue;
            }
            set
            {
                // A new percentage only takes effect when ModelExchangerDefaultCheck is on. For
                // example, a value of 80 with an air-to-air price of 1000 gives a price of 800.
                this.optionSetting.ModelExchangerDefaultValue = value;
                this.DefaultPriceChanged(true);
            }
        }

        /// <summary>
        ///转换器-价格.
        /// </summary>
        public bool ModelVentilatorDefaultCheck
        {
            get
            {
                return this.optionSetting.ModelVentilatorDefaultCheck;
            }
            set
            {
                // This mirrors the exchanger pair, but DefaultPriceChanged(false) recomputes
                // ConventionalVentilatorPrice instead.
                this.optionSetting.ModelVentilatorDefaultCheck = value;
                this.DefaultPriceChanged(false);
            }
        }

        /// <summary>
        /// 转换器-价格-默认值.
        /// </summary>
        public double ModelVentilatorDefaultValue
        {
            get
            {
                return this.optionSetting.ModelVentilatorDefaultValue;
            }
            set
            {
                this.optionSetting.ModelVentilatorDefaultValue = value;
                this.DefaultPriceChanged(false);
            }
        }

        /// <summary>
        /// 货币符号.
        /// </summary>
        public string ModelCurrencySymbol 
        {
            get
            {
                return this.optionSetting.ModelCurrencySymbol;
            }
            set
            {
                // Every character with code 92 is replaced by the character with code 165 before
                // the value is stored. A null value throws at IndexOf and nothing is stored.
                if (value.IndexOf(Convert.ToChar(92)) > -1)
                {
                    value = value.Replace(Convert.ToChar(92), Convert.ToChar(165));
                }
                this.optionSetting.ModelCurrencySymbol = value;
            }
        }

        /// <summary>
        /// 机型列表
        /// </summary>
        public ModelSettingCollection TargetModelList
        {
            get
            {
                // This returns the live collection from the options object, not a copy. Row edits
                // change the OptionSetting directly.
                return this.optionSetting.ModelList;
            }
        }
        /// <summary>
        /// 机型输入框
        /// </summary>
        public Boolean ModelUsedEnabled
        {
            get
            {
                // Per-model used boxes are editable only while ModelAll is off. The "ModelAll"
                // branch raises this property again.
                return !this.optionSetting.ModelAll;
            }
        }
        /// <summary>
        /// 换气扇价格输入框
        /// </summary>
        public Boolean ModelExchangerColumnEnabled
        {
            get
            {
                // Price cells are editable only while the default percentage is not applied; the
                // same holds for ModelVentilatorColumnEnabled below.
                return !this.optionSetting.ModelExchangerDefaultCheck;
            }
        }
        /// <summary>
        /// 外墙价格输入框
        /// </summary>
        public Boolean ModelVentilatorColumnEnabled
        {
            get
            {
                return !this.optionSetting.ModelVentilatorDefaultCheck;
            }
        }

        /// <summary>
        /// 所设置的值是否可保存.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                // This is always true. The handler still raises it on each change, so bindings
                // re-query it.
                return  true;
            }
        }


        /// <summary>
        /// 所设置的值是否有更改.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                // The flag is set by the option handler and cleared only after
                // "UpdateSettingOption". The handlers raise CanSubmit, not HasChanges.
                return this.hasLocalChanges;
            }
        }
        #endregion
      
        #region 事件
        // 设置PropertyChanged.
        private void OnOptionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // One handler serves the options object and every subscribed ModelSetting. Any
            // recognised property name marks the options as changed. Names not listed below are
            // ignored and leave the flag alone.
            if (args.PropertyName == "Language")
            {
                //添加语言切换
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
                this.RaisePropertyChanged(() => this.ContentTitle);
                this.RaisePropertyChanged(() => this.LanguageList);
                this.RaisePropertyChanged(() => this.LanguageGet);
            }
            else if (args.PropertyName == "UnitTemperature")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
            }
            else if (args.PropertyName == "UnitAirflow")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
            }
            else if (args.PropertyName == "UnitEnthalpy")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
            }
            else if (args.PropertyName == "FanSpeedExtraHigh")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
                // Fan speed changes also re-raise TargetModelList so the model grid re-reads it.
                this.RaisePropertyChanged(() => this.TargetModelList);
            }
            else if (args.PropertyName == "FanSpeedHigh")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
                this.RaisePropertyChanged(() => this.TargetModelList);
            }
            else if (args.PropertyName == "FanSpeedLow")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
                this.RaisePropertyChanged(() => this.TargetModelList);
            }
            else if (args.PropertyName == "ModelList")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
            }
            else if (args.PropertyName == "ModelAll")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
                this.RaisePropertyChanged(() => this.ModelUsedEnabled);
            }
            else if (args.PropertyName == "ModelExchangerDefaultCheck")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
                this.RaisePropertyChanged(() => this.ModelExchangerColumnEnabled);

            }
            else if (args.PropertyName == "ModelExchangerDefaultValue")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(()=>this.CanSubmit);
            }
            else if (args.PropertyName == "ModelVentilatorDefaultCheck")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
                this.RaisePropertyChanged(() => this.ModelVentilatorColumnEnabled);
               
            }
            else if (args.PropertyName == "ModelVentilatorDefaultValue")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);

            }

            else if (args.PropertyName == "ModelCurrencySymbol")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);

            }

            else if (args.PropertyName == "IsUsed")
            {
                // "IsUsed" and the three price names come from ModelSetting rows, since the same
                // handler is attached to each row.
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);

            }

            else if (args.PropertyName == "AirToAirPrice")
            {
                // A change to one model's air-to-air price recomputes both derived prices for all
                // models, not only the sender. Each part still runs only if its default check is
                // on.
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
                this.DefaultPriceChanged(true);
                this.DefaultPriceChanged(false);
            }

            else if (args.PropertyName == "SensibleHeatExchangerPrice")
            {
                // Derived-price writes made by DefaultPriceChanged land here only if the model
                // raises them. This branch just sets the flag and does not recompute, so the
                // writes cannot start a loop.
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);

            }

            else if (args.PropertyName == "ConventionalVentilatorPrice")
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged(() => this.CanSubmit);
            }
        }


        // SettingsPropertyChanged.
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "DeletePropertyChanged")
            {
                // Detaching uses the current optionSetting and its current rows. This must happen
                // before "UpdateSettingOption" swaps the reference, or the old objects keep
                // calling this handler.
                this.optionSetting.PropertyChanged -= new PropertyChangedEventHandler(this.OnOptionPropertyChanged);
                //删除Model事件
                foreach (ModelSetting modelSpecification in this.optionSetting.ModelList)
                {
                    modelSpecification.PropertyChanged -= new PropertyChangedEventHandler(this.OnOptionPropertyChanged);
                }
            }
            else if (args.PropertyName == "UpdateSettingOption")
            {
                // The new options object is adopted, and its model list is reconciled before any
                // handler is attached. Renames and additions made during reconciliation therefore
                // do not set the change flag.
                this.optionSetting = settings.Options;
                //创建Model事件
                this.MakeModelSettings();
                // Rows added by MakeModelSettings exist by now, so this loop subscribes them too.
                // Removed rows never receive a handler.
                this.optionSetting.PropertyChanged += new PropertyChangedEventHandler(this.OnOptionPropertyChanged);
                foreach (ModelSetting modelSpecification in this.optionSetting.ModelList)
                {
                    modelSpecification.PropertyChanged += new PropertyChangedEventHandler(this.OnOptionPropertyChanged);
                }
                //同步焓值计算设置值
                this.userSetting.PsychrometricSetting.UnitTemperature = this.optionSetting.UnitTemperature;
                // Together with the temperature line above, this copies the loaded units into the
                // psychrometric settings. The booleans' setters are bypassed, so the options
                // object is not written.
                this.userSetting.PsychrometricSetting.UnitAirflow = this.optionSetting.UnitAirflow;
                this.userSetting.PsychrometricSetting.UnitEnthalpy = this.optionSetting.UnitEnthalpy;

                //应用
                this.ChangeViewLanguage(this.optionSetting.Language);

                // Every bound property is re-raised because the whole options object was replaced,
                // not just one value.
                this.RaisePropertyChanged(() => this.LanguageList);
                this.RaisePropertyChanged(() => this.LanguageGet);
                this.RaisePropertyChanged(() => this.TemperatureCelsius);
                this.RaisePropertyChanged(() => this.TemperatureFahrenheit);
                this.RaisePropertyChanged(() => this.AirflowMeter);
                this.RaisePropertyChanged(() => this.AirflowFeet);
                this.RaisePropertyChanged(() => this.EnthalpyKJ);
                this.RaisePropertyChanged(() => this.EnthalpyBTU);
                this.RaisePropertyChanged(() => this.FanSpeedExtraHigh);
                this.RaisePropertyChanged(() => this.FanSpeedHigh);
                this.RaisePropertyChanged(() => this.FanSpeedLow);

                this.RaisePropertyChanged(() => this.ModelAll);
                this.RaisePropertyChanged(() => this.ModelExchangerDefaultCheck);
                this.RaisePropertyChanged(() => this.ModelExchangerDefaultValue);
                this.RaisePropertyChanged(() => this.ModelVentilatorDefaultCheck);
                this.RaisePropertyChanged(() => this.ModelVentilatorDefaultValue);
                this.RaisePropertyChanged(() => this.ModelCurrencySymbol);
                this.RaisePropertyChanged(() => this.TargetModelList);

                this.RaisePropertyChanged(() => this.ContentTitle);
  
                // The flag is cleared last, so freshly loaded options start as unchanged.
                this.hasLocalChanges = false;
            }
            else if (args.PropertyName == "UpdateLanguage")
            {
                // "Language" is raised by name because the property has no getter for a
                // lambda-based notification.
                this.RaisePropertyChanged("Language");
                
            }
           
        } 
        #endregion
       
        #region  方法

        /// <summary>
        /// 语言应用.
        /// </summary>
        /// <param name="language">语言枚举.</param>
        private void ChangeViewLanguage(LanguageTypes language)
        {
            CultureInfo culture = null;

            // TryGetValue sets culture to null when the language has no entry, and the method then
            // returns without changing the culture.
            CultureResources.Cultures.TryGetValue(language, out culture);

            if (culture == null)
            {
                return;
            }
            CultureResources.ChangeCulture(culture);
        
        }
 
        /// <summary>
        /// 价格默认值改变形式.
        /// </summary>
        /// <param name="isExchanger">机型类型.</param>
        private void DefaultPriceChanged(Boolean isExchanger)
        {
            // true selects the sensible heat exchanger price and false selects the conventional
            // ventilator price. Each branch acts only when its default check is on.
            switch (isExchanger)
            {
                case false:
                    if (this.ModelVentilatorDefaultCheck == true)
                    {
                        foreach (ModelSetting modelSpecification in this.optionSetting.ModelList)
                        {
                          // The percentage is divided by 100. For example, an air-to-air price of
                          // 500 with a value of 60 gives 300 for every model.
                          modelSpecification.ConventionalVentilatorPrice = modelSpecification.AirToAirPrice * (this.ModelVentilatorDefaultValue / 100);
                        }
                    }
                    break;
                case true:
                    if (this.ModelExchangerDefaultCheck == true)
                    {
                        foreach (ModelSetting modelSpecification in this.optionSetting.ModelList)
                        {
                            modelSpecification.SensibleHeatExchangerPrice = modelSpecification.AirToAirPrice * (this.ModelExchangerDefaultValue / 100);
                        }
                    }
                    break;
                default:
                    break;
            }

 
        }

        /// <summary>
        /// 更新Model列表状态.
        /// </summary>
        private void MakeModelSettings()
        {
            // Rows are collected first and removed in a second loop, so ModelList is not changed
            // while it is being enumerated.
            List<ModelSetting> staleModels = new List<ModelSetting>();

            // A row is stale when no specification in userSetting.ModelSpecifications has the same
            // ID.
            foreach (ModelSetting modelSpecification in this.optionSetting.ModelList)
            {
                Boolean exist = false;
                foreach (ModelSpecification addModel in this.userSetting.ModelSpecifications)
                {
                    if (addModel.ID == modelSpecification.ID)
                    {
                        exist = true;
                        break;
                    }
                }
                if (!exist)
                {
                    staleModels.Add(modelSpecification);
                }
            }
            foreach (ModelSetting modelSpecification in staleModels)
            {
                this.optionSetting.ModelList.Remove(modelSpecification);
            }

            // Each specification either renames the first row with the same ID or appends a new
            // row. For example, rows {1,2} and specifications {2,3} become rows {2,3}, with row 2
            // renamed.
            foreach (ModelSpecification modelSpecification in this.userSetting.ModelSpecifications)
            {
                Boolean exist = false;
                foreach (ModelSetting optimodel in this.optionSetting.ModelList)
                {
                    if (optimodel.ID == modelSpecification.ID)
                    {
                        optimodel.Name = modelSpecification.Name;
                        exist = true;
                        break;
                    }
                }
                if (!exist)
                {
                    // Only ID and Name are set on a new row. Its used flag and prices keep the
                    // ModelSetting defaults.
                    this.optionSetting.ModelList.Add(new ModelSetting { ID = modelSpecification.ID, Name = modelSpecification.Name });
                }
            }
        }
        #endregion
    }
}
