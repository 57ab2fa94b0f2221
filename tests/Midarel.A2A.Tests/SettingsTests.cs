using System.Collections.Generic;
using System.IO;
using System.Linq;
using Midarel.A2A.Manager;
using Midarel.A2A.Models;
using NUnit.Framework;

namespace Midarel.A2A.Tests
{
    public class SettingsTests
    {
        [Test]
        public void WriteThenReadRoundTripsChangedSettings()
        {
            var settings = new SelectionSettings();
            settings.Selection.TotalSupplyAir = 480;
            settings.Selection.Frequency = FrequencyTypes.Type60Hz220V;
            settings.CalculationCooling.Cop = 3.2;
            settings.Options.UnitTemperature = UnitTemperatureTypes.Fahrenheit;
            settings.Options.Language = LanguageTypes.Japanese;
            settings.Options.ModelList.Add(new ModelSetting { ID = 2, Name = "A2A-500", IsUsed = true, AirToAirPrice = 1500 });

            string path = Path.Combine(Path.GetTempPath(), "midarel-settings-" + System.Guid.NewGuid() + ".xml");
            var manager = new SelectionSettingsManager();
            try
            {
                manager.Write(settings, path);
                string xml = File.ReadAllText(path);
                Assert.That(xml, Does.Contain("<UnitTemperature>Fahrenheit</UnitTemperature>").And.Contain("<Language>Japanese</Language>"));
                Assert.That(xml, Does.Not.Contain("HasErrors"));

                var read = manager.Read(path);
                Assert.That(read.Selection.TotalSupplyAir, Is.EqualTo(480));
                Assert.That(read.Selection.Frequency, Is.EqualTo(FrequencyTypes.Type60Hz220V));
                Assert.That(read.CalculationCooling.Cop, Is.EqualTo(3.2));
                Assert.That(read.Options.UnitTemperature, Is.EqualTo(UnitTemperatureTypes.Fahrenheit));
                Assert.That(read.Options.ModelList.GetModelSetting(2).AirToAirPrice, Is.EqualTo(1500));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Test]
        public void UpdateSettingsInstallsDefaultsAndNotifies()
        {
            var settings = new SelectionSettings();
            settings.Selection.TotalSupplyAir = 480;
            settings.Options.UnitAirflow = UnitAirAlowTypes.Feet;
            var raised = new List<string>();
            settings.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            settings.UpdateSettings();

            Assert.That(settings.Selection.TotalSupplyAir, Is.EqualTo(0));
            Assert.That(settings.Selection.Frequency, Is.EqualTo(FrequencyTypes.Type50Hz220V));
            Assert.That(settings.Options.UnitAirflow, Is.EqualTo(UnitAirAlowTypes.Meter));
            Assert.That(settings.CalculationHeating.Cop, Is.EqualTo(1.5));
            Assert.That(raised, Is.EqualTo(new[] { "DeletePropertyChanged", "UpdateSettingOption", "UpdateSetting", "UpdateLanguage" }));
        }

        [Test]
        public void OutOfRangeValueIsReportedAndStillStored()
        {
            var setting = new CalculationSetting();
            var changed = new List<string>();
            setting.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            setting.HoursInDay = 25;
            Assert.That(setting.HoursInDay, Is.EqualTo(25));
            Assert.That(setting.HasErrors, Is.True);
            Assert.That(setting.GetErrors(CalculationSetting.HoursInDayPropertyName).Cast<object>().Count(), Is.EqualTo(1));

            setting.HoursInDay = 8;
            Assert.That(setting.HasErrors, Is.False);
            Assert.That(changed, Is.EqualTo(new[] { "HoursInDay", "HoursInDay" }));
        }
    }
}
