/*
 * Supplies the cells of a month grid. Positions 0 to 6 are weekday names. Each later position
 * becomes a day number by subtracting the seven header cells and _firstDayOfWeekNumber, then
 * adding one. Values below 1 are trailing days of the previous month and values above _daysInMonth
 * are days of the next month. GetView builds a TextView for a position, layers CellStyle objects
 * onto it and wires its click. Current-month cells go to HandleTextViewClick, which restyles the
 * old and new selection and notifies OnItemClicked. Cells from the neighbouring months call
 * OnPrevMonthItemClick or OnNextMonthItemClick. The Date and FirstDayOfWeek setters both call
 * ComputePositions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Math = System.Math;

namespace LanteRia.Droid
{
    internal sealed partial class CalendarViewAdapter : BaseAdapter
    {
        #region Fields

        private readonly Context _context;
        private DateTime _date;
        private DayOfWeek _weekStartDay;
        private DateTime _firstDateOfMonth;
        /// <summary>
        /// Number of grid cells in the first week row that come before day 1; day 1 sits at
        /// position 7 plus this value.
        /// </summary>
        private int _firstDayOfWeekNumber;
        /// <summary>
        /// The cell currently drawn with the clicked style; it is restyled as a plain day when
        /// another day is clicked.
        /// </summary>
        private TextView _focusedItem;
        /// <summary>
        /// Set from the first date assigned, while still MinValue, and afterwards by each click on
        /// a current-month day.
        /// </summary>
        private DateTime _focusedItemDate;
        private FirstDayOfWeekMode _firstDayOfTheWeek = FirstDayOfWeekMode.Autodetect;
        private int _daysInMonth;

        #endregion

        #region Properties

        public FirstDayOfWeekMode FirstDayOfWeek {
            get { return _firstDayOfTheWeek; }
            set {
                _firstDayOfTheWeek = value;
                ComputePositions();
            }
        }

        /// <summary>
        /// Compared only by day, month and year, so its time part does not matter.
        /// </summary>
        public DateTime Today = DateTime.Now;

        /// <summary>
        /// Stores only the date part, which lets ApplyStyleToCellInCurrentMonth match the selected
        /// cell with a plain equality test.
        /// </summary>
        public DateTime Date {
            get { return _date; }
            set {
                if ( _focusedItemDate == DateTime.MinValue ) {
                    _focusedItemDate = value;
                }
                _date = value.Date;

                ComputePositions();
            }
        }

        /// <summary>
        /// Weekend styling is applied only while this is true and the day's DayOfWeek is in
        /// WeekendDays.
        /// </summary>
        public bool HighlightWeekend = true;

        public List<DayOfWeek> WeekendDays = new List<DayOfWeek> {
            DayOfWeek.Saturday,
            DayOfWeek.Sunday
        };

        /// <summary>
        /// Null means no date has an event; see CheckIfDateHasAnEvent.
        /// </summary>
        public Func<DateTime, bool> HasDateAnEvent;

        public Action<DateTime> OnItemClicked;

        /// <summary>
        /// Receives the date shown on the clicked previous-month cell.
        /// </summary>
        public Action<DateTime> OnPrevMonthItemClick;

        /// <summary>
        /// Receives the date shown on the clicked next-month cell.
        /// </summary>
        public Action<DateTime> OnNextMonthItemClick;

        public CellStyle EventDateStyle;

        public CellStyle EventAndClickedDateStyle;

        public CellStyle WeekendDateStyle;

        public CellStyle ClickedDateStyle;

        public CellStyle OthersMonthsDateStyle;

        public CellStyle NormalDateStyle;

        public CellStyle TodayDateStyle;

        public CellStyle DaysOfTheWeekNameStyle;

        #endregion

        #region Constructors

        public CalendarViewAdapter( Context context, DateTime date )
        {
            _context = context;

            // event style
            EventDateStyle = new CellStyle( _context.Resources.GetDrawable( Droid.Resource.Drawable.Calendar_event_days_background ), null, null );
            // Default styles set only some attributes. Normal days get a background and black
            // text, today is bold, weekends are red, and other months' days are light grey.
            EventAndClickedDateStyle = new CellStyle(
                _context.Resources.GetDrawable( Droid.Resource.Drawable.Calendar_event_and_clicked_day_background ), null, null );
            WeekendDateStyle = new CellStyle( null, null, Color.Red );
            ClickedDateStyle = new CellStyle(
                _context.Resources.GetDrawable( Droid.Resource.Drawable.Calendar_clicked_day_background ), null, null );

            // months style
            OthersMonthsDateStyle = new CellStyle( null, null, Color.LightGray );
            NormalDateStyle = new CellStyle(
                _context.Resources.GetDrawable( Droid.Resource.Drawable.Calendar_normal_day_background ), null, Color.Black );
            TodayDateStyle = new CellStyle( null, TypefaceStyle.Bold, Color.Black );

            // days style
            DaysOfTheWeekNameStyle = new CellStyle( null, null, Color.Black);

            // Goes through the setter, so the time part is dropped, _focusedItemDate is
            // initialised and ComputePositions runs.
            Date = date;
        }

        #endregion

        #region Overrides

        public override View GetView( int position, View convertView, ViewGroup parent )
        {
            // A recycled view is returned as it is, with its old text, style and click handler;
            // CalendarMonthView rebinds the adapter to get fresh cells.
            if ( convertView != null ) { return convertView; }

            TextView textView = new TextView( _context ) {
                Gravity = GravityFlags.Center
            };

            // White text is the fallback; any style with a text colour replaces it.
            textView.SetTextColor( Color.White );
            textView.SetTextSize( ComplexUnitType.Dip, 17 );

            textView.Clickable = true;

            // days of the week header
            if ( position < 7 ) {
                CellStyle.Apply( DaysOfTheWeekNameStyle, textView );
                // For header cells the position is the column, 0 to 6.
                textView.Text = GetDayOfWeekName( position );
                textView.SetSingleLine();
                return textView;
            }

            // cells style
            var day = GetDayInCurrentMonth( position );
            // Example with _firstDayOfWeekNumber 3 and a 30-day month: position 10 gives day 1 and
            // position 39 gives day 30, so both land here. Position 9 gives day 0, which goes to
            // the previous-month branch, and position 40 gives day 31, which goes to the
            // next-month branch.
            if ( IsCurrentMonthPosition( position ) ) {
                // * current month 

                textView.Text = day.ToString();
                // HandleTextViewClick reads this back to work out which day was clicked.
                textView.Tag = position;
                textView.Click += HandleTextViewClick;

                var dateInCurrentMonth = new DateTime( Date.Year, Date.Month, day );

                ApplyStyleToCellInCurrentMonth( textView, dateInCurrentMonth );

                return textView;
            }

            // A positive value is the day number in the following month, e.g. day 31 of a 30-day
            // month gives 1.
            var posInNextMonth = PositionInNextMonth( position );
            if ( posInNextMonth > 0 ) {
                // * next month

                CellStyle.Apply( OthersMonthsDateStyle, textView );

                // Builds that day number in the current month, then moves it one month ahead, e.g.
                // 2 becomes day 2 of the next month.
                var dayInNextMonth = new DateTime( Date.Year, Date.Month, posInNextMonth ).AddMonths( 1 );
                textView.Text = dayInNextMonth.Day.ToString();
                textView.Click += ( sender, e ) => OnNextMonthItemClick?.Invoke( dayInNextMonth );

                return textView;
            }

            var posInPrevMonth = PositionInPrevMonth( position );
            // A negative value counts back from the 1st: -1 is the last day of the previous month.
            if ( posInPrevMonth < 0 ) {
                // * previous month 

                CellStyle.Apply( OthersMonthsDateStyle, textView );

                // Example: posInPrevMonth -3 gives the date three days before the 1st of the shown
                // month.
                var dayInPrevMonth = new DateTime( Date.Year, Date.Month, 1 ).AddDays( posInPrevMonth );
                textView.Text = dayInPrevMonth.Day.ToString();
                textView.Click += ( sender, e ) => OnPrevMonthItemClick?.Invoke( dayInPrevMonth );
            }

            // Every non-header position falls into one of the three ranges, so this return follows
            // the previous-month branch.
            return textView;
        }

        public override Java.Lang.Object GetItem( int position )
        {
            // Cells are built from their position alone, so no item object is exposed.
            return null;
        }

        public override long GetItemId( int position )
        {
            return position;
        }

        public override int Count {
            get {
                // The seven header cells, the leading cells and the month's days, plus one,
                // rounded up to a whole week. Example: 3 leading cells and 30 days give 41, then
                // 42. With 0 leading cells and 28 days the sum is 36, so an extra row of
                // next-month days is added.
                int res = _daysInMonth + _firstDayOfWeekNumber + 1 + 7 /* number of cells in week */;

                while ( res % 7 != 0 ) {
                    res++;
                }

                return res;
            }
        }

        #endregion

        #region Methods

        private void HandleTextViewClick( object sender, EventArgs e )
        {
            TextView textView = (TextView)sender;

            // The position stored on the cell when GetView built it.
            int position = (int)textView.Tag;
            if ( IsCurrentMonthPosition( position ) ) {
                // Must run before Date changes, because it restyles the old cell against the old
                // Date. ignoreFocus keeps the clicked style off it. A null _focusedItem is
                // ignored by CellStyle.Apply.
                ApplyStyleToCellInCurrentMonth( _focusedItem, Date, true );

                // Stays in the same month, so only the day changes; _focusedItemDate is already
                // set and is left alone by the setter.
                Date = new DateTime( Date.Year, Date.Month, GetDayInCurrentMonth( position ) );
                // The new Date matches this cell, so it gets the clicked style and becomes
                // _focusedItem.
                ApplyStyleToCellInCurrentMonth( textView, Date );

                // CalendarMonthView uses this to raise OnDateSelected and refresh its header.
                OnItemClicked?.Invoke( Date );

                _focusedItem = textView;
                _focusedItemDate = Date;
            }
        }

        /// <summary>
        /// Styles are layered in a fixed order, and each one changes only the attributes it sets,
        /// so later styles win. Example: a weekend day that is also today ends up bold with red
        /// text. A cell matching Date then gets the clicked style, and the event-and-clicked style
        /// if it has an event.
        /// </summary>
        private void ApplyStyleToCellInCurrentMonth( TextView textView, DateTime date, bool ignoreFocus = false )
        {
            CellStyle.Apply( NormalDateStyle, textView );

            if ( date.Day == Today.Day && date.Year == Today.Year && date.Month == Today.Month ) {
                CellStyle.Apply( TodayDateStyle, textView );
            }

            if ( CheckIfDateHasAnEvent( date ) ) {
                CellStyle.Apply( EventDateStyle, textView );
            }

            if ( HighlightWeekend && WeekendDays.Contains( date.DayOfWeek ) ) {
                CellStyle.Apply( WeekendDateStyle, textView );
            }

            if ( ignoreFocus ) return;

            // Date holds no time part, so this matches exactly the selected day; the side effect
            // makes the cell drawn for it the focused one.
            if ( date == Date ) {
                _focusedItem = textView;
                CellStyle.Apply( ClickedDateStyle, textView );

                if ( CheckIfDateHasAnEvent( date ) ) {
                    CellStyle.Apply( EventAndClickedDateStyle, textView );
                }
            }
        }

        private int GetDayInCurrentMonth( int position )
        {
            // Example: with _firstDayOfWeekNumber 2, position 9 gives 9 - 2 + 1 - 7 = 1, the first
            // day of the month.
            return position - _firstDayOfWeekNumber + 1  /* day 1 is on 0 index so we add 1 */ - 7 /* number of cells in week */;
        }

        private bool IsCurrentMonthPosition( int position )
        {
            // True exactly when the day number is between 1 and _daysInMonth.
            return PositionInPrevMonth( position ) >= 0 && PositionInNextMonth( position ) < 1;
        }

        private int PositionInPrevMonth( int position )
        {
            // Zero for day 1 and negative for cells before it.
            return GetDayInCurrentMonth( position ) - 1;
        }

        private int PositionInNextMonth( int position )
        {
            int dayInCurrentMonth = GetDayInCurrentMonth( position );

            // Positive only past the last day of the month.
            return dayInCurrentMonth - _daysInMonth;
        }

        private bool CheckIfDateHasAnEvent( DateTime date )
        {
            // Returns false when no predicate is set.
            return HasDateAnEvent != null && HasDateAnEvent( date );
        }

        #endregion

        #region Static methods

        private static DateTime GetFirstDayOfWeek( DateTime dayInWeek )
        {
            // Uses the culture of the current thread.
            CultureInfo defaultCultureInfo = CultureInfo.CurrentCulture;

            return GetFirstDayOfWeek( dayInWeek, defaultCultureInfo );
        }

        /// <summary>
        /// Steps back one day at a time until the culture's first weekday is reached, at most six
        /// steps; the time part is dropped.
        /// </summary>
        private static DateTime GetFirstDayOfWeek( DateTime dayInWeek, CultureInfo cultureInfo ) {
            DayOfWeek firstDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDayInWeek = dayInWeek.Date;
            while ( firstDayInWeek.DayOfWeek != firstDay )
                firstDayInWeek = firstDayInWeek.AddDays( -1 );

            return firstDayInWeek;
        }

        /// <summary>
        /// AbbreviatedDayNames starts at Sunday. When the week starts on Sunday the column indexes
        /// it directly; otherwise the offset comes from the current culture's first weekday, not
        /// from FirstDayOfWeek.
        /// </summary>
        private string GetDayOfWeekName( int column  )
        {
            if ( _weekStartDay == DayOfWeek.Sunday ) {
                return DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames[column];
            }

            DayOfWeek firstDayOfWeek = GetFirstDayOfWeek( DateTime.Now ).DayOfWeek;
                var length = DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames.Length;
            // Wraps past the end of the seven names. With a Monday-first culture, column 6 gives 1
            // + 6 = 7, so index 0, Sunday, is used.
            if ( (int)firstDayOfWeek + column >= length ) {
                return DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames[( (int)firstDayOfWeek + column - length )];
            }

            return DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames[( (int)firstDayOfWeek + column )];
        }

        #endregion
    }
}
