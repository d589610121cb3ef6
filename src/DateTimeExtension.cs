using System;
using System.Globalization;

public static class DateTimeExtension
{
    private static GregorianCalendar _gc = new GregorianCalendar();

    public static int GetWeekOfMonth(this DateTime time)
    {
        DateTime first = new DateTime(time.Year, time.Month, 1, 0, 0, 0, time.Kind);
        return time.GetWeekOfYear() - first.GetWeekOfYear() + 1;
    }

    public static int GetWeekOfYear(this DateTime time)
    {
        return _gc.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
    }
}
