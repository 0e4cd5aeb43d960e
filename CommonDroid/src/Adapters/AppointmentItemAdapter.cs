/*
 * Binds a list of Appointment objects to list rows and puts a date header above a row whenever its
 * calendar date differs from the previous entry's. The constructor decodes the icon bitmaps,
 * resolves colors and the reserved label, reads the current user's signature and converts 12 dp to
 * pixels once. GetView reuses these for every row through a ViewHolder kept in the row's Tag. Each
 * row's text, colors and icons depend on the appointment type, on whether the current user is
 * responsible, and on the Done and Reserved flags. Dispose releases the bitmaps and the inflater
 * and drops the list.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core;
using Core.Extensions;
using Core.Utils;
using Domain;
using Java.Lang;
using CommonDroid.Extensions;
using Android.Support.V4.Content;

namespace CommonDroid.Adapters
{
    public sealed class AppointmentItemAdapter : BaseAdapter
    {
        private readonly LayoutInflater _inflater;
        private Context _context;
        /// <summary>
        /// Read by index in GetView; each header is decided by comparing an entry with the one
        /// before it, so a date shows once only when entries of the same day sit next to each
        /// other.
        /// </summary>
        private IList<Appointment> _appointments;
        private Bitmap _doneBitmap;
        private Bitmap _reservedBitmap;
        private Color _premonitionDateNegative;
        private Color _premonitionDatePositive;
        private Color _secondaryTextColor;
        /// <summary>
        /// Captured from the first inflated row so that rows greyed as Canceled can be restored
        /// when they are recycled for another appointment.
        /// </summary>
        private ColorStateList _firstLineDefaultColor;
        private Bitmap _appointmentBitmap;
        private Bitmap _todoBitmap;
        private Bitmap _hearingBitmap;

        private string _reservedString;
        /// <summary>
        /// Compared with each appointment's Responsible field to decide whether the description
        /// gets a name prefix and whether a reserved entry's text is replaced.
        /// </summary>
        private string _currentUser;

        /// <summary>
        /// Pixel edge of the small status icons, derived from 12 dp: at a display density of 2.0 it
        /// is 24 px.
        /// </summary>
        private int _littleImagesSize;

        /// <summary>
        /// Rows expose no Java object; an appointment can be looked up by its id through
        /// GetItemById.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get
            {
                // A missing list counts as zero rows.
                if (_appointments != null)
                    return _appointments.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Holds the child views found once per inflated row, so a recycled row skips FindViewById.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView LblFirstLine;
            public TextView LblSecondLine;
            public TextView LblThirdLine;

            public ImageView ImgCategory;

            public TextView LblFrom;
            public TextView LblTo;

            public LinearLayout LyImages;

            public TextView LblHeader;

            public ImageView ImgType;
        }

        public AppointmentItemAdapter(Context ctx, IList<Appointment> items)
        {
            // With a null context every field keeps its default value, so Count is 0 and GetView
            // returns the view it was given.
            if (ctx == null)
                return;

            _context = ctx;
            _appointments = items;
            _inflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;

            _doneBitmap = BitmapFactory.DecodeResource(_context.Resources, Resource.Drawable.checkDone);
            _reservedBitmap = BitmapFactory.DecodeResource(_context.Resources, Resource.Drawable.reserved);

            _premonitionDateNegative = new Color(ContextCompat.GetColor(ctx, Resource.Color.outOfRangeCurrentMonthColor));
            _premonitionDatePositive = new Color(ContextCompat.GetColor(ctx, Resource.Color.redDateFont));

            _secondaryTextColor = new Color(ContextCompat.GetColor(ctx, Resource.Color.secondaryTextColor));

            _appointmentBitmap = BitmapFactory.DecodeResource(_context.Resources, Resource.Drawable.appointment);
            _todoBitmap = BitmapFactory.DecodeResource(_context.Resources, Resource.Drawable.todo);
            _hearingBitmap = BitmapFactory.DecodeResource(_context.Resources, Resource.Drawable.hearing);

            _reservedString = ctx.GetString(Resource.String.agenda_reserved);
            // The signature is read once here, so every row is compared against the user who was
            // current when the adapter was built.
            _currentUser = Core.CoreContext.Current.CurrentUser.Signature;

            // ApplyDimension scales 12 dp by the display density; the cast truncates any fraction
            // of a pixel.
            _littleImagesSize =
                (int)
                TypedValue.ApplyDimension(ComplexUnitType.Dip, 12, ctx.Resources.DisplayMetrics);
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView,
                                                   Android.Views.ViewGroup parent)
        {
            // Without a list the recycled view is handed back unchanged, which may be null.
            if (_appointments == null) return convertView;

            var item = _appointments[position];

            ViewHolder ret;
            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.item_appointment_today, null);

                ret = new ViewHolder
                {
                    LblFirstLine =
                        convertView.FindViewById<TextView>(Resource.Id.first_line),
                    LblSecondLine =
                        convertView.FindViewById<TextView>(Resource.Id.second_line),
                    LblThirdLine = convertView.FindViewById<TextView>(Resource.Id.third_line),
                    LyImages = convertView.FindViewById<LinearLayout>(Resource.Id.ly_images),

                    ImgCategory = convertView.FindViewById<ImageView>(Resource.Id.img_category),

                    LblFrom =
                        convertView.FindViewById<TextView>(Resource.Id.list_item_agenda_time_from),
                    LblTo = convertView.FindViewById<TextView>(Resource.Id.list_item_agenda_time_to),
                    LblHeader = convertView.FindViewById<TextView>(Resource.Id.lbl_header),

                    ImgType = convertView.FindViewById<ImageView>(Resource.Id.img_type)
                };

                // Only the first inflated row supplies the default first-line colors; later rows
                // reuse them.
                if (_firstLineDefaultColor == null)
                    _firstLineDefaultColor = ret.LblFirstLine.TextColors;

                convertView.Tag = ret;
            }
            else
                ret = (ViewHolder)convertView.Tag;


            // A recycled row may still hold the icons of its previous appointment, so they are
            // cleared first; the done icon is then added before the reserved icon.
            ret.LyImages.RemoveAllViews();
            if (item.Done) CreateImage(_doneBitmap, ret.LyImages);

            if (item.Reserved)
                CreateImage(_reservedBitmap, ret.LyImages);

            // Example: for entries dated day A, day A, day B, headers show at positions 0 and 2
            // and are hidden at position 1.
            if (position == 0)
            {
                ret.LblHeader.Visibility = ViewStates.Visible;
                ret.LblHeader.Text = _appointments[position].AppointmentDate.DateToString();
            }
            else
            {
                if (item.AppointmentDate.Date != _appointments[position - 1].AppointmentDate.Date)
                {
                    ret.LblHeader.Visibility = ViewStates.Visible;
                    ret.LblHeader.Text = _appointments[position].AppointmentDate.DateToString();
                }
                else
                    ret.LblHeader.Visibility = ViewStates.Gone;
            }

            ret.LblFrom.Visibility = ViewStates.Visible;
            ret.LblTo.Visibility = ViewStates.Visible;

            switch (item.Type)
            {
                case AppointmentType.Appointment:
                case AppointmentType.Absence:
                case AppointmentType.Canceled:
                    // When someone else is responsible, the name is prefixed, e.g. Responsible
                    // "AB" with description "Call" gives "(AB) Call".
                    ret.LblFirstLine.Text = item.Responsible == _currentUser
                                                ? item.Description
                                                : string.Format("({0}) {1}", item.Responsible, item.Description);
                    ret.LblSecondLine.Text = item.Folder != null ? item.Folder.Name : string.Empty;
                    ret.LblThirdLine.Text = item.Contact != null ? item.Contact.ToString() : string.Empty;

                    ret.LblFrom.SetTextColor(Color.Black);
                    ret.LblFrom.Text = item.StartHour.TimeToString();
                    // The end time is the start plus Length in ticks: a start of 09:30 with a
                    // 45-minute length shows 10:15.
                    ret.LblTo.Text = (item.StartHour.AddTicks(item.Length.Ticks)).TimeToString();

                    ret.ImgType.SetImageBitmap(_appointmentBitmap);

                    // Canceled entries are greyed with the secondary color; the other types here
                    // restore the default, since a recycled row may still be grey.
                    if (item.Type == AppointmentType.Canceled)
                    {
                        ret.LblFirstLine.SetTextColor(_secondaryTextColor);
                    }
                    else
                    {
                        ret.LblFirstLine.SetTextColor(_firstLineDefaultColor);
                    }

                    break;
                // Hearings use the folder's judicial data as the third line instead of the
                // contact, and they use the hearing icon.
                case AppointmentType.Hearing:
                    ret.LblFirstLine.Text = item.Responsible == _currentUser
                                                ? item.Description
                                                : string.Format("({0}) {1}", item.Responsible, item.Description);
                    ret.LblSecondLine.Text = item.Folder != null ? item.Folder.Name : string.Empty;
                    ret.LblThirdLine.Text = (item.Folder != null && item.Folder.JudicialData != null)
                                                ? item.Folder.JudicialData.ToString()
                                                : string.Empty;

                    ret.LblFirstLine.SetTextColor(_firstLineDefaultColor);
                    ret.LblFrom.SetTextColor(Color.Black);
                    ret.LblFrom.Text = item.StartHour.TimeToString();
                    ret.LblTo.Text = (item.StartHour.AddTicks(item.Length.Ticks)).TimeToString();

                    ret.ImgType.SetImageBitmap(_hearingBitmap);
                    break;
                case AppointmentType.Todo:
                    ret.LblFirstLine.Text = item.Responsible == _currentUser
                                                ? item.Description
                                                : string.Format("({0}) {1}", item.Responsible, item.Description);
                    ret.LblFirstLine.SetTextColor(_firstLineDefaultColor);
                    ret.LblSecondLine.Text = item.Folder != null && !string.IsNullOrEmpty(item.Folder.Name)
                                                 ? item.Folder.Name
                                                 : string.Empty;
                    ret.LblThirdLine.Text = (item.Folder != null && item.Folder.JudicialData != null)
                                                ? item.Folder.JudicialData.ToString()
                                                : string.Empty;

                    if (!item.Done) //only done == false tasks should get the NOTIFICATION call....
                    {
                        ret.LblTo.Visibility = ViewStates.Gone;

                        int days = item.NotificationDayCounter();

                        var color = _premonitionDatePositive;
                        if (days > 0)
                        {
                            color = _premonitionDateNegative;
                        }

                        ret.LblFrom.Text = days == 0 ? null : days.ToString();
                        ret.LblFrom.SetTextColor(color);
                    }
                    else
                    {
                        ret.LblFrom.Visibility = ViewStates.Invisible;
                        ret.LblTo.Visibility = ViewStates.Invisible;
                    }

                    ret.ImgType.SetImageBitmap(_todoBitmap);
                    break;
                // Other types set no text, color or type icon here.
                default:
                    break;
            }

            //workaround as we don't have a appointment title implement our "public" title
            //if are reservied and it is not ours we skip our server description and put our own
            //otherweise skip it as normal
            if (item.Reserved && item.Responsible != _currentUser)
            {
                // This runs after the switch so that it overrides any description set there,
                // whatever the type.
                ret.LblFirstLine.Text = _reservedString;
            }

            // The comparison ignores case, so "Form" or "FORM" also gives green; a null, empty or
            // any other category gives red.
            if (!string.IsNullOrEmpty(item.Category) && item.Category.EqualsIgnoreCase("form"))
            {
                ret.ImgCategory.SetBackgroundColor(Color.Green);
            }
            else
            {
                ret.ImgCategory.SetBackgroundColor(Color.Red);
            }

            return convertView;
        }

        /// <summary>
        /// Adds a square icon of _littleImagesSize pixels to the given container. The image view
        /// is returned, but callers here ignore it.
        /// </summary>
        private ImageView CreateImage(Bitmap bitmap, Android.Views.IViewManager lyImages)
        {
            var img = new ImageView(_context);
            img.SetImageBitmap(bitmap);

            lyImages.AddView(img, new ViewGroup.LayoutParams(_littleImagesSize, _littleImagesSize));
            return img;
        }

        public Appointment GetItemById(int appointmentId)
        {
            // Returns the first appointment whose Id matches, or null when none does.
            return _appointments.FirstOrDefault(a => a.Id == appointmentId);
        }

        /// <summary>
        /// Releases every decoded bitmap and the inflater and clears the list, so afterwards Count
        /// is 0 and GetView returns its input; base.Dispose runs last.
        /// </summary>
        public void Dispose()
        {
            _inflater.Dispose();
            _context = null;
            _appointments = null;

            if (_doneBitmap != null)
            {
                _doneBitmap.Dispose();
                _doneBitmap = null;
            }

            if (_reservedBitmap != null)
            {
                _reservedBitmap.Dispose();
                _reservedBitmap = null;
            }

            if (_appointmentBitmap != null)
            {
                _appointmentBitmap.Dispose();
                _appointmentBitmap = null;
            }

            if (_todoBitmap != null)
            {
                _todoBitmap.Dispose();
                _todoBitmap = null;
            }

            if (_hearingBitmap != null)
            {
                _hearingBitmap.Dispose();
                _hearingBitmap = null;
            }
            base.Dispose();
        }
    }
}
