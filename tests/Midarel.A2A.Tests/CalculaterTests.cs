using Midarel.A2A.Calculater;
using Midarel.A2A.Models;
using NUnit.Framework;

namespace Midarel.A2A.Tests
{
    public class CalculaterTests
    {
        [Test]
        public void ConvertsEachQuantityBothWaysInBothUnitSystems()
        {
            var user = new UserSetting();
            var converter = new ConvertCalculater(user);
            Assert.That(new[] { converter.TemperatureFromC(20), converter.TemperatureToC(20), converter.AirflowFromM(500),
                                converter.AirflowToM(500), converter.EnthalpyFromJ(40), converter.EnthalpyToJ(40) },
                        Is.EqualTo(new double[] { 20, 20, 500, 500, 40, 40 }));

            user.PsychrometricSetting.UnitTemperature = UnitTemperatureTypes.Fahrenheit;
            user.PsychrometricSetting.UnitAirflow = UnitAirAlowTypes.Feet;
            user.PsychrometricSetting.UnitEnthalpy = UnitEnthalpyTypes.BTU;
            Assert.That(converter.TemperatureFromC(20), Is.EqualTo(68).Within(1e-9));
            Assert.That(converter.TemperatureToC(212), Is.EqualTo(100).Within(1e-9));
            Assert.That(converter.AirflowFromM(1699.011), Is.EqualTo(1000).Within(0.001));   // 1 CFM = 1.699011 m3/h
            Assert.That(converter.AirflowToM(100), Is.EqualTo(169.9011).Within(0.0001));
            Assert.That(converter.EnthalpyFromJ(23.26), Is.EqualTo(10).Within(1e-9));         // 1 Btu/lb = 2.326 kJ/kg
            Assert.That(converter.EnthalpyToJ(10), Is.EqualTo(23.26).Within(1e-9));
        }

        // Published values at 101.325 kPa, kJ/kg of dry air: saturated air and dry air from the ASHRAE
        // Handbook Fundamentals psychrometric table (hs, hda), 25 °C / 50 % read from the psychrometric chart.
        [TestCase(-10, 100, -6.07)]
        [TestCase(0, 100, 9.47)]
        [TestCase(20, 100, 57.55)]
        [TestCase(30, 100, 100.00)]
        [TestCase(30, 0, 30.18)]
        [TestCase(25, 50, 50.3)]
        public void MoistAirEnthalpyMatchesPublishedValuesWithinHalfKilojoule(double dryBulb, double relativeHumidity, double published)
        {
            var psychrometrics = new PsychrometricCalculater(new UserSetting());
            Assert.That(psychrometrics.GetMoistAirEnthalpyFromRelativeHumidity(dryBulb, relativeHumidity), Is.EqualTo(published).Within(0.5));
        }
    }
}
