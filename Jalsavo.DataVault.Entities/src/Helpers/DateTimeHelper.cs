/*
 * Packs the components of a DateTimeOffset into one decimal whose digits read yyyyMMddHHmmssfff,
 * using the value's own offset without converting it to UTC.
 */
using System;

namespace Jalsavo.DataVault.Entities.Helpers;

public static class DateTimeHelper
{
    public static decimal ToNumeric(this DateTimeOffset dt)
    {
        decimal datePart = (dt.Year * 10000000000000m) +
                           (dt.Month * 100000000000m) +
                           (dt.Day * 1000000000m);

        // For example, 13:05:30.250 gives 130000000 + 500000 + 30000 + 250 = 130530250.
        decimal timePart = (dt.Hour * 10000000m) +
                           (dt.Minute * 100000m) +
                           (dt.Second * 1000m) +
                           dt.Millisecond;

        return datePart + timePart;
    }

    /// <summary>
    /// This is the date half of ToNumeric, so ToNumericDate + ToNumericTime equals ToNumeric.
    /// </summary>
    public static decimal ToNumericDate(this DateTimeOffset dt)
    {
        return (dt.Year * 10000000000000m) +
               (dt.Month * 100000000000m) +
               (dt.Day * 1000000000m);
    }

    public static decimal ToNumericTime(this DateTimeOffset dt)
    {
        return (dt.Hour * 10000000m) +
               (dt.Minute * 100000m) +
               (dt.Second * 1000m) +
               dt.Millisecond;
    }
}
