using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using Midarel.A2A.Infrastructure.Behaviors;
using Midarel.A2A.Models;
using Midarel.A2A.ViewModels;
using NUnit.Framework;
using Unity;
using Unity.Lifetime;

namespace Midarel.A2A.Tests
{
    /// <summary>
    /// Midarel.A2A's view models under Mono, with the container MainModule sets up (the two settings singletons) and
    /// the dialogs answered by handlers on their interaction requests. The WPF-bound view models
    /// (ImageCalculateViewModel with the load and payback figures, the views, MainModule) need
    /// PresentationFramework, which Mono does not have, so they are not loaded here.
    /// </summary>
    public class ViewModelTests
    {
        private ISelectionSettings settings;
        private IUserSetting userSetting;

        [SetUp]
        public void MakeContainer()
        {
            var container = new UnityContainer();
            container.RegisterType<ISelectionSettings, SelectionSettings>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUserSetting, UserSetting>(new ContainerControlledLifetimeManager());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            this.settings = container.Resolve<ISelectionSettings>();
            this.userSetting = container.Resolve<IUserSetting>();
        }

        [Test]
        public void SaveWritesTheSettingsOnScreenAndOpenInstallsThemAgain()
        {
            string path = Path.Combine(Path.GetTempPath(), "midarel-vm-" + System.Guid.NewGuid() + ".xml");
            var options = new OptionViewModel(this.settings, this.userSetting);
            var toolbar = new MainToolBarViewModel(this.settings, this.userSetting);
            var menu = new MainMenuBarViewModel(this.settings, this.userSetting);
            toolbar.SaveFileRequest.Raised += (s, e) => { var c = (SaveFileDialogConfirmation)e.Context; c.FileName = path; c.Confirmed = true; e.Callback(); };
            menu.OpenFileRequest.Raised += (s, e) => { var c = (OpenFileDialogConfirmation)e.Context; c.FileName = path; c.Confirmed = true; e.Callback(); };
            bool saved = false;
            toolbar.SaveCompleteInformationRequest.Raised += (s, e) => saved = true;
            try
            {
                this.settings.Selection.TotalSupplyAir = 480;
                toolbar.SaveCommand.Execute(null);
                Assert.That(saved, Is.True);
                Assert.That(File.ReadAllText(path), Does.Contain("<TotalSupplyAir>480</TotalSupplyAir>"));

                this.settings.UpdateSettings();
                this.userSetting.SettingFilePath = string.Empty;
                menu.OpenCommand.Execute(null);
                Assert.That(this.settings.Selection.TotalSupplyAir, Is.EqualTo(480));
                Assert.That(this.userSetting.SettingFilePath, Is.EqualTo(path));
                // the options screen reconciles the model list of the file opened with the catalogue
                Assert.That(options.TargetModelList.Select(m => m.Name), Is.EqualTo(new[] { "A2A-250", "A2A-500" }));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Test]
        public void NewResetsTheSettingsOnlyWhenConfirmed()
        {
            var toolbar = new MainToolBarViewModel(this.settings, this.userSetting);
            bool answer = false;
            toolbar.NewFileInformationRequest.Raised += (s, e) => { ((MessageConfirmation)e.Context).Confirmed = answer; e.Callback(); };
            this.settings.Selection.TotalSupplyAir = 480;
            this.userSetting.SettingFilePath = "a.xml";

            toolbar.NewCommand.Execute(null);
            Assert.That(this.settings.Selection.TotalSupplyAir, Is.EqualTo(480));

            answer = true;
            toolbar.NewCommand.Execute(null);
            Assert.That(this.settings.Selection.TotalSupplyAir, Is.EqualTo(0));
            Assert.That(this.userSetting.SettingFilePath, Is.Empty);
        }

        [Test]
        public void OptionsDerivePricesKeepUnitsInStepAndSwitchLanguage()
        {
            var options = new OptionViewModel(this.settings, this.userSetting);
            this.settings.UpdateSettings();
            Assert.That(options.LanguageGet.Key, Is.EqualTo(LanguageTypes.English));

            var model = options.TargetModelList[0];
            model.AirToAirPrice = 1000;
            options.ModelExchangerDefaultValue = 80;
            options.ModelExchangerDefaultCheck = true;
            options.ModelVentilatorDefaultCheck = true;
            options.ModelVentilatorDefaultValue = 50;
            Assert.That(new[] { model.SensibleHeatExchangerPrice, model.ConventionalVentilatorPrice }, Is.EqualTo(new[] { 800d, 500d }));
            model.AirToAirPrice = 2000;
            Assert.That(new[] { model.SensibleHeatExchangerPrice, model.ConventionalVentilatorPrice }, Is.EqualTo(new[] { 1600d, 1000d }));

            options.ModelCurrencySymbol = "\\";
            Assert.That(this.settings.Options.ModelCurrencySymbol, Is.EqualTo("¥"));
            options.AirflowFeet = true;
            Assert.That(this.userSetting.PsychrometricSetting.UnitAirflow, Is.EqualTo(UnitAirAlowTypes.Feet));
            Assert.That(this.settings.Options.UnitAirflow, Is.EqualTo(UnitAirAlowTypes.Feet));
            Assert.That(options.HasChanges, Is.True);

            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                options.Language = LanguageTypes.Japanese;
                Assert.That(options.ContentTitle, Is.EqualTo("機種別価格"));
                options.Language = LanguageTypes.English;
                Assert.That(options.ContentTitle, Is.EqualTo("Model prices"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Test]
        public void CalculationSettingsTakeTheSelectionForItsSeasonAndLimitsInTheDisplayUnit()
        {
            this.settings.Selection.ReturnAirDryBulbTemperature = 22;
            this.settings.Selection.ReturnAirRelativeHumidity = 45;
            this.settings.Selection.OutdoorAirDryBulbTemperature = 0;
            this.settings.Selection.OutdoorAirRelativeHumidity = 40;
            this.userSetting.PsychrometricSetting.UnitTemperature = UnitTemperatureTypes.Fahrenheit;

            var vm = new CalculationSettingViewModel(this.settings, this.userSetting);

            var heating = this.settings.CalculationHeating;
            Assert.That(new[] { heating.IndoorDryBulbTemperature, heating.IndoorRelativeHumidity, heating.OutdoorDryBulbTemperature, heating.OutdoorRelativeHumidity },
                        Is.EqualTo(new[] { 22d, 45d, 0d, 40d }));
            Assert.That(vm.IsHeatingEnabled, Is.False);
            Assert.That(vm.IsCoolingEnabled, Is.True);
            Assert.That((double)vm.OutdoorDryBulbTemperatureConstraint.MinInclusive, Is.EqualTo(5).Within(1e-9));
            Assert.That((double)vm.OutdoorDryBulbTemperatureConstraint.MaxInclusive, Is.EqualTo(109.4).Within(1e-9));
        }

        [Test]
        public void SelectionOffersModelsInUseWithUnitsForTheAirflowAndRatesThePickedOne()
        {
            var vm = new SelectionViewModel(this.settings, this.userSetting);
            this.settings.Selection.TotalSupplyAir = 1000;
            this.settings.Selection.OutdoorAirExternalStaticPressure = 100;
            Assert.That(vm.SelectModelList, Is.Empty);

            this.settings.Options.ModelAll = true;
            this.settings.Options.FanSpeedLow = false;
            // 50 Hz, 100 Pa: A2A-250 250 / 190 m3/h per unit, A2A-500 500 / 370 m3/h per unit
            Assert.That(vm.SelectModelList.Select(m => m.DisplayName), Is.EqualTo(new[]
                {
                    "A2A-250 x 4Units, \"ExtraHigh\"", "A2A-250 x 6Units, \"High\"", "A2A-500 x 2Units, \"ExtraHigh\"", "A2A-500 x 3Units, \"High\""
                }));

            this.settings.Selection.SelectModel = vm.SelectModelList[3];
            Assert.That(vm.RealAirVolume, Is.EqualTo(1110).Within(1e-9));
            Assert.That(vm.EnthalpyExchangerEfficiencyHeating, Is.EqualTo(68.38).Within(1e-9));
            Assert.That(vm.EnthalpyExchangerEfficiencyCooling, Is.EqualTo(63.38).Within(1e-9));
        }

        [Test]
        public void PsychrometricChartPlacesSupplyAirBetweenOutdoorAndReturnAir()
        {
            var selection = this.settings.Selection;
            selection.OutdoorAirDryBulbTemperature = 0;
            selection.OutdoorAirRelativeHumidity = 50;
            selection.ReturnAirDryBulbTemperature = 20;
            selection.ReturnAirRelativeHumidity = 50;
            selection.OutdoorAirExternalStaticPressure = 100;
            selection.SelectModel = new SelectModelData { ModelID = 2, FanSpeed = FanSpeedTypes.High, Units = 1 };
            var vm = new PsychrometricChartViewModel(this.settings, this.userSetting);

            var saturated20 = vm.ChartData.Single(p => p.DryBulbTemperature == 20).AbsoluteHumidity100;
            Assert.That(saturated20, Is.EqualTo(14.75).Within(0.1));   // g/kg(DA) at 101.325 kPa

            var points = vm.StatePoints;
            Assert.That(points[2].DryBulbTemperature, Is.EqualTo(20 * 0.7838).Within(1e-9));   // sensible efficiency 88 - 0.026 * 370
            Assert.That(points[2].Point, Is.GreaterThan(points[0].Point).And.LessThan(points[1].Point));
        }
    }
}
