using System;
using System.Globalization;

public static class DateTimeExtension
{
    private static GregorianCalendar calendar = new GregorianCalendar();

    public static int GetWeekOfMonth(this DateTime time)
    {
        DateTime first = new DateTime(time.Year, time.Month, 1, 0, 0, 0, time.Kind);
        return time.GetWeekOfYear() - first.GetWeekOfYear() + 1;
    }

    public static int GetWeekOfYear(this DateTime time)
    {
        return calendar.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
    }
}
