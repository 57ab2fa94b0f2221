/*
 * Holds a device timestamp as six bytes in the order two-digit year, month, day, hour, minute,
 * second, and converts it to and from DateTime. Parse builds the bytes from a DateTime. ToDateTime
 * rebuilds a DateTime by formatting the bytes as text and parsing it back, and CompareTotalSeconds
 * subtracts through that conversion.
 */
using System;
using System.Globalization;

namespace Pelbenix.Bms.Util
{
    public class DeviceTime
    {
        private byte[] _timeArray;

        public DeviceTime(byte[] timeBytes)
        {
            _timeArray = timeBytes;
        }

        public byte[] ToArray()
        {
            return _timeArray;
        }

        public int Length
        {
            get
            {
                return 6;
            }
        }

        public double CompareTotalSeconds(DateTime time)
        {
            var deviceTime = ToDateTime();

            // Positive when this device time is later than time; e.g. 12:00:30 against 12:00:00
            // gives 30. An unparseable device time becomes DateTime.MinValue, which produces a
            // large negative result.
            var diff = deviceTime - time;

            return diff.TotalSeconds;
        }

        public double CompareTotalSeconds(DeviceTime deviceTime)
        {
            return CompareTotalSeconds(deviceTime.ToDateTime());
        }

        public static DeviceTime Parse(DateTime dateTime)
        {
            // Only the last two digits of the year are stored, so the century is lost, and
            // ToDateTime restores it through the current culture's two-digit-year rule.
            var highYear = Convert.ToByte(dateTime.ToString("yy", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            var month = Convert.ToByte(dateTime.Month);
            var day = Convert.ToByte(dateTime.Day);
            var hour = Convert.ToByte(dateTime.Hour);
            var minute = Convert.ToByte(dateTime.Minute);
            var second = Convert.ToByte(dateTime.Second);

            return new DeviceTime(new byte[] { highYear, month, day, hour, minute, second });
        }

        public override string ToString()
        {
            if (_timeArray == null)
            {
                return "null";
            }

            return string.Format(CultureInfo.InvariantCulture, "{0:D2}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}",
                                     _timeArray[0], _timeArray[1], _timeArray[2], _timeArray[3], _timeArray[4], _timeArray[5]);
        }

        public DateTime ToDateTime()
        {
            if (_timeArray == null)
            {
                return DateTime.MinValue;
            }

            var datetimeStr = string.Format(CultureInfo.InvariantCulture, "{0:00}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}",
                                     _timeArray[0], _timeArray[1], _timeArray[2], _timeArray[3], _timeArray[4], _timeArray[5]);

            // 日時として解釈できない場合は MinValue を返す
            DateTime productionTime;
            try
            {           
                // Bytes that make no valid date, such as month 13 or hour 25, fail ParseExact and
                // fall into the catch below.
                productionTime = DateTime.ParseExact(datetimeStr, "yy-MM-dd HH:mm:ss", null);
            }
            catch(Exception)
            {
                productionTime = DateTime.MinValue;
            }
            return productionTime;
        }
    }
}
