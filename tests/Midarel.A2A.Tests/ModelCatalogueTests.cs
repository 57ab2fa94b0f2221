using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Midarel.A2A.Models;
using NUnit.Framework;

namespace Midarel.A2A.Tests
{
    /// <summary>
    /// Points the app setting "Model" at the shipped catalogue: under the test host the program folder
    /// (command line argument 0) is the host's, so the setting gets this folder's full path.
    /// </summary>
    [SetUpFixture]
    public class CatalogueSetup
    {
        [OneTimeSetUp]
        public void PointModelSetting()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("Model");
            config.AppSettings.Settings.Add("Model", Path.Combine(TestContext.CurrentContext.TestDirectory, "Data", "ModelSpecification.xml"));
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }

    public class ModelCatalogueTests
    {
        [Test]
        public void UserSettingLoadsCatalogueAndPicksModelsForAirflow()
        {
            var specs = new UserSetting().ModelSpecifications;
            Assert.That(specs.Select(m => m.Name), Is.EqualTo(new[] { "A2A-250", "A2A-500" }));

            Func<int, int[]> fit = required => specs
                .Where(m => specs.GetSelectModelAirflow(m.ID, FrequencyTypes.Type50Hz220V, FanSpeedTypes.ExtraHigh).GetRealAirVolume(100) >= required)
                .Select(m => m.ID).ToArray();
            Assert.That(fit(240), Is.EqualTo(new[] { 1, 2 }));
            Assert.That(fit(300), Is.EqualTo(new[] { 2 }));

            // A2A-500 at 60 Hz, High, 50 Pa: airflow 510 - 1.2 * 50 = 450; efficiencies x - 0.026 * 450.
            var model = specs.GetSelectModel(2);
            Assert.That(model.GetModelAirFlow(FrequencyTypes.Type60Hz220V, FanSpeedTypes.High).GetRealAirVolume(50), Is.EqualTo(450).Within(1e-9));
            Assert.That(model.GetHeatExchangerEfficiency(50, FrequencyTypes.Type60Hz220V, FanSpeedTypes.High), Is.EqualTo(76.3).Within(1e-9));
            Assert.That(model.GetEnthalpyExchangerEfficiencyHeating(50, FrequencyTypes.Type60Hz220V, FanSpeedTypes.High), Is.EqualTo(66.3).Within(1e-9));
            Assert.That(model.GetEnthalpyExchangerEfficiencyCooling(50, FrequencyTypes.Type60Hz220V, FanSpeedTypes.High), Is.EqualTo(61.3).Within(1e-9));
        }

        [Test]
        public void UnknownEntriesGiveNullOrZeroAndAirflowStopsAtZero()
        {
            var specs = new UserSetting().ModelSpecifications;
            Assert.That(specs.GetSelectModel(99), Is.Null);
            Assert.That(specs.GetSelectModelAirflow(99, FrequencyTypes.Type50Hz220V, FanSpeedTypes.Low), Is.Null);
            Assert.That(specs.GetSelectModelAirflow(1, FrequencyTypes.Type50Hz240V, FanSpeedTypes.Low), Is.Null);
            Assert.That(specs.GetSelectModel(1).GetHeatExchangerEfficiency(50, FrequencyTypes.Type50Hz240V, FanSpeedTypes.Low), Is.EqualTo(0));

            // A2A-250, 50 Hz, Low: 150 - 0.7 * 300 < 0, so no airflow, and the efficiency is the curve's constant.
            Assert.That(specs.GetSelectModelAirflow(1, FrequencyTypes.Type50Hz220V, FanSpeedTypes.Low).GetRealAirVolume(300), Is.EqualTo(0));
            Assert.That(specs.GetSelectModel(1).GetHeatExchangerEfficiency(300, FrequencyTypes.Type50Hz220V, FanSpeedTypes.Low), Is.EqualTo(90));
        }
    }
}
