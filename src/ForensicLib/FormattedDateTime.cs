/*
 * Wraps a date and renders it as year-month-day and 24-hour time in the invariant culture, for
 * example 2020-05-06 07:08:09, with no time zone marker.
 */
using System;
using System.Globalization;

namespace ForensicLib
{
    public sealed class FormattedDateTime
    {
        private readonly DateTime value;

        internal FormattedDateTime(DateTime value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value.ToString(@"yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
