/*
 * Converts temperatures between Celsius and Fahrenheit, returning whole Fahrenheit degrees and
 * Celsius to one decimal.
 */
using System;
using System.Collections.Concurrent;
using EasyModbus;


namespace Pelbenix.Module.Modbus {
    public class TempMath {
        public static double ToFahrenheit(double c) {
            c = Math.Round(c, 1, MidpointRounding.AwayFromZero);
            // Example: 21.25 first rounds to 21.3, giving 70.34, which rounds to 70.
            return Math.Round((c * 1.8) + 32.0);
        }

        public static double ToCentigrade(double f) {
            return Math.Round((f - 32.0) / 1.8, 1, MidpointRounding.AwayFromZero);
        }
    }
}
