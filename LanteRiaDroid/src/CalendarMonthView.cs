/*
 * A vertical calendar widget: a header row (previous button, month label, next button) sits above
 * a seven-column grid whose cells come from a CalendarViewAdapter. The adapter holds the date,
 * weekend and style settings, and most public properties here forward to it. Setters that change
 * what cells show then call NotifyDataSetChanged so the grid redraws. Both arrow buttons and
 * clicks on neighbouring-month cells move the Date property by one month. The Date setter
 * refreshes the grid and header and raises OnDateSelected, plus OnMonthChanged when the month or
 * year differs. Clicks on days of the shown month come back through the adapter's OnItemClicked
 * instead, which raises OnDateSelected and refreshes only the header.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace LanteRia.Droid
{
    public sealed class CalendarMonthView : LinearLayout
    {
        #region Fields

        /// <summary>
        /// Holds the selected date, Today, weekend settings and every cell style; this view keeps
        /// only the header format and the two event delegates.
        /// </summary>
        private readonly CalendarViewAdapter _adapter;
        /// <summary>
        /// Passed to DateTime.ToString, so the header shows the full month name and four-digit year
        /// in the current culture.
        /// </summary>
        string _headerDateFormat = @"MMMM yyyy";

        private Action<DateTime> _onDateSelected;
        private Action<DateTime> _onMonthChanged;

        #endregion

        #region Properties

        public Button BtnPrevMonth { get; private set; }

        public TextView LblHeader { get; private set; }

        public Button BtnNextMonth { get; private set; }

        public ExpandableHeightGridView CalendarGridView { get; private set; }

        /// <summary>
        /// Write-only; the grid is redrawn at once so event styling follows the new predicate.
        /// </summary>
        public Func<DateTime, bool> HasDateAnEvent {
            set {
                _adapter.HasDateAnEvent = value;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Backed by a private delegate so the view and the adapter callbacks can raise it
        /// directly.
        /// </summary>
        public event Action<DateTime> OnDateSelected {
            add { _onDateSelected += value; }
            remove { _onDateSelected -= value; }
        }

        public event Action<DateTime> OnMonthChanged {
            add { _onMonthChanged += value; }
            remove { _onMonthChanged -= value; }
        }

        /// <summary>
        /// The header text is rebuilt from the selected date as soon as the format changes.
        /// </summary>
        public string HeaderDateFormat {
            get { return _headerDateFormat; }
            set {
                _headerDateFormat = value;
                UpdateCalendarHeader();
            }
        }

        /// <summary>
        /// The adapter uses this to decide which cell gets TodayDateStyle.
        /// </summary>
        public DateTime Today {
            get { return _adapter.Today; }
            set {
                _adapter.Today = value;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Also reached from both arrow buttons and from clicks on the other months' cells.
        /// AddMonths clamps the day, so stepping forward from day 31 into a 30-day month lands on
        /// day 30.
        /// </summary>
        public DateTime Date {
            get { return _adapter.Date; }
            set {
                // Captured before the adapter changes so the old month and year can be compared
                // below.
                var monthBeforeChange = _adapter.Date;
                _adapter.Date = value;

                NotifyDataSetChanged();
                UpdateCalendarHeader();

                // Raised on every set, even when the same date is set again.
                _onDateSelected?.Invoke( value );

                // The month and the year are compared.
                if ( _adapter.Date.Month != monthBeforeChange.Month || _adapter.Date.Year != monthBeforeChange.Year ) {
                    _onMonthChanged?.Invoke( value );
                }
            }
        }

        public bool HighlightWeekend {
            get { return _adapter.HighlightWeekend; }
            set {
                _adapter.HighlightWeekend = value;
                NotifyDataSetChanged();
            }
        }

        public List<DayOfWeek> WeekendDays {
            get { return _adapter.WeekendDays; }
            set {
                _adapter.WeekendDays = value;
                NotifyDataSetChanged();
            }
        }

        public FirstDayOfWeekMode FirstDayOfWeek {
            get { return _adapter.FirstDayOfWeek; }
            set {
                _adapter.FirstDayOfWeek = value;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// A plain field, not forwarded to the adapter. It only reaches the label when
        /// CellStyle.Apply runs, in AddCalendarHeader and in Init, so assigning it later leaves the
        /// label unchanged.
        /// </summary>
        public CellStyle HeaderLabelStyle;

        /// <summary>
        /// This style setter and the ones after it do not redraw; new styles show the next time the
        /// grid rebuilds its cells.
        /// </summary>
        public CellStyle EventDateStyle {
            set { _adapter.EventDateStyle = value; }
        }

        public CellStyle WeekendDateStyle {
            set { _adapter.WeekendDateStyle = value; }
        }

        public CellStyle ClickedDateStyle {
            set { _adapter.ClickedDateStyle = value; }
        }

        public CellStyle OthersMonthsDateStyle {
            set { _adapter.OthersMonthsDateStyle = value; }
        }

        public CellStyle NormalDateStyle {
            set { _adapter.NormalDateStyle = value; }
        }

        public CellStyle TodayDateStyle {
            set { _adapter.TodayDateStyle = value; }
        }

        public CellStyle DaysOfTheWeekNameStyle {
            set { _adapter.DaysOfTheWeekNameStyle = value; }
        }

        public CellStyle EventAndClickedDateStyle {
            set { _adapter.EventAndClickedDateStyle = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The grid is added first and the header is inserted at index 0 afterwards, so the header
        /// ends up above the grid.
        /// </summary>
        public CalendarMonthView( Context context, IAttributeSet attrs )
            : base( context, attrs )
        {
            Orientation = Orientation.Vertical;

            // Starts on the current date; the adapter's Date setter drops the time part.
            _adapter = new CalendarViewAdapter( context, DateTime.Now );

            CalendarGridView = new ExpandableHeightGridView( context ) {
                Expanded = true
            };

            CalendarGridView.SetVerticalSpacing( 10 );
            CalendarGridView.SetHorizontalSpacing( 10 );
            CalendarGridView.Adapter = _adapter;
            // Seven columns match one week; the adapter's first seven positions are the weekday
            // names.
            CalendarGridView.SetNumColumns( 7 );
            CalendarGridView.LayoutParameters = new LayoutParams( ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1f );
            AddView( CalendarGridView );

            // Day clicks inside the shown month bypass the Date setter, so the grid is not rebuilt
            // and OnMonthChanged is not raised; only the header text is refreshed.
            _adapter.OnItemClicked = dt => {
                _onDateSelected?.Invoke( dt );
                UpdateCalendarHeader();
            };

            AddCalendarHeader( context );
        }

        #endregion

        #region Publics

        /// <summary>
        /// The label's weight of 4 against 1 for each button gives it most of the row width.
        /// </summary>
        private void AddCalendarHeader( Context context )
        {
            BtnPrevMonth = new Button( context ) {
                Text = @"<",
                LayoutParameters = new LayoutParams( ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1f )
            };
            BtnPrevMonth.Click += ( sender, e ) => Date = _adapter.Date.AddMonths( -1 );
            // The clicked date passed by the adapter is ignored; the selection simply moves one
            // month back through the Date setter.
            _adapter.OnPrevMonthItemClick = ( obj ) => Date = _adapter.Date.AddMonths( -1 );

            LblHeader = new TextView( context );
            // During construction HeaderLabelStyle is still null, so Apply returns without
            // changing the label; Init applies it again.
            CellStyle.Apply( HeaderLabelStyle, LblHeader );
            LblHeader.SetTextSize( ComplexUnitType.Dip, 20 );
            LblHeader.Gravity = GravityFlags.Center;
            LblHeader.LayoutParameters = new LayoutParams( ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.FillParent, 4f );
            // The label must exist before this call, because UpdateCalendarHeader writes its Text.
            UpdateCalendarHeader();

            BtnNextMonth = new Button( context ) {
                Text = @">",
                LayoutParameters = new LayoutParams( ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1f )
            };
            BtnNextMonth.Click += ( sender, e ) => Date = _adapter.Date.AddMonths( 1 );
            // As with the previous-month callback, the clicked date is ignored and the selection
            // moves one month forward.
            _adapter.OnNextMonthItemClick = ( obj ) => Date = _adapter.Date.AddMonths( 1 );

            var layout = new LinearLayout( context );
            layout.Orientation = Orientation.Horizontal;
            var lp = new LayoutParams( ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent );
            lp.SetMargins( 5, 5, 5, 5 );
            layout.LayoutParameters = lp;

            layout.AddView( BtnPrevMonth );
            layout.AddView( LblHeader );
            layout.AddView( BtnNextMonth );

            AddView( layout, 0 );
        }

        /// <summary>
        /// The first three assignments go through refreshing setters. The style assignments after
        /// them do not redraw; the header label's style is applied to the label at once.
        /// </summary>
        public void Init(List<DayOfWeek> weekendDays,
                        FirstDayOfWeekMode firstDayOfWeek,
                        bool highlightWeekend,
                        CellStyle weekendDateStyle,
                        CellStyle headerLabelStyle,
                        CellStyle daysOfTheWeekNameStyle,
                        CellStyle eventDateStyle,
                        CellStyle clickedDateStyle,
                        CellStyle othersMonthsDateStyle,
                        CellStyle normalDateStyle,
                        CellStyle todayDateStyle,
                        CellStyle eventAndClickedDateStyle)
        {
            // Each of these first three setters triggers its own grid refresh.
            WeekendDays = weekendDays;
            FirstDayOfWeek = firstDayOfWeek;
            HighlightWeekend = highlightWeekend;
            WeekendDateStyle = weekendDateStyle;
            HeaderLabelStyle = headerLabelStyle;
            CellStyle.Apply( HeaderLabelStyle, LblHeader );
            DaysOfTheWeekNameStyle = daysOfTheWeekNameStyle;
            EventDateStyle = eventDateStyle;
            ClickedDateStyle = clickedDateStyle;
            OthersMonthsDateStyle = othersMonthsDateStyle;
            NormalDateStyle = normalDateStyle;
            TodayDateStyle = todayDateStyle;
            EventAndClickedDateStyle = eventAndClickedDateStyle;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Setting Adapter again resets the grid, so cells are built fresh through GetView instead
        /// of reusing views that GetView would return unchanged. InvalidateViews then forces a
        /// redraw.
        /// </summary>
        public void NotifyDataSetChanged()
        {
            CalendarGridView.Adapter = _adapter;
            CalendarGridView.InvalidateViews();
            GC.Collect();
        }

        /// <summary>
        /// Reads the adapter's date, so the header follows selections made by grid clicks as well
        /// as by the Date property.
        /// </summary>
        private void UpdateCalendarHeader()
        {
            LblHeader.Text = _adapter.Date.ToString( _headerDateFormat );
        }

        #endregion
    }
}
