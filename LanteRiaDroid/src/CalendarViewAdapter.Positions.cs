using System;

namespace LanteRia.Droid
{
    internal sealed partial class CalendarViewAdapter
    {
        /// <summary>
        /// Sets the month's first date and length, the first weekday of the grid and the number of
        /// leading cells before day 1.
        /// </summary>
        private void ComputePositions()
        {
            _firstDateOfMonth = new DateTime( _date.Year, _date.Month, 1 );
            _daysInMonth = DateTime.DaysInMonth( _date.Year, _date.Month );
            _weekStartDay = _firstDayOfTheWeek == FirstDayOfWeekMode.Autodetect
                ? GetFirstDayOfWeek( _firstDateOfMonth ).DayOfWeek
                : (DayOfWeek)_firstDayOfTheWeek;
            _firstDayOfWeekNumber = ( (int)_firstDateOfMonth.DayOfWeek - (int)_weekStartDay + 7 ) % 7;
        }
    }
}
