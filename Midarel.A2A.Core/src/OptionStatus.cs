/*
 * Fan speed and frequency kinds used as keys when looking up model airflow data.
 */
namespace Midarel.A2A
{
    public enum FanSpeedTypes
    {
        None = 0,
        Low = 1,
        High = 2,
        ExtraHigh = 4
    }

    public enum FrequencyTypes
    {
        None,
        Type50Hz220V,
        Type50Hz230V,
        Type50Hz240V,
        Type60Hz220V,
    }
}
