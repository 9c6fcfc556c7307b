using System;
using System.Globalization;

namespace Ixledex.CashRegister.Interfaces
{
    /// <summary>
    /// Number and date format of the register's XML: a point as decimal separator, no group
    /// separator, dates as yyyy-MM-dd and date times as yyyy-MM-dd HH:mm:ss.
    /// </summary>
    public class AeeFormatter : IFormatProvider
    {
        private static readonly NumberFormatInfo Numbers = NumberFormatInfo.InvariantInfo;
        private static readonly DateTimeFormatInfo Dates = CreateDates();

        private static DateTimeFormatInfo CreateDates()
        {
            var dates = (DateTimeFormatInfo)DateTimeFormatInfo.InvariantInfo.Clone();
            dates.ShortDatePattern = "yyyy-MM-dd";
            dates.LongTimePattern = "HH:mm:ss";
            dates.FullDateTimePattern = "yyyy-MM-dd HH:mm:ss";
            return DateTimeFormatInfo.ReadOnly(dates);
        }

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(NumberFormatInfo))
                return Numbers;
            if (formatType == typeof(DateTimeFormatInfo))
                return Dates;
            return null;
        }
    }
}
