/*
 * List adapter for appointments in a timesheet. Each row shows the description, the appointment
 * date, the folder name and the total worked hours. The list is set through SetItemsAndRefresh;
 * until then Count is 0. Rows reuse recycled views through a ViewHolder in the Tag, and the
 * indexer is the way to reach an appointment, since GetItem returns null.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Domain;
using System.Collections.Generic;
using Core.Utils;

namespace CommonDroid.Adapters
{
    public class TimesheetItemAdapter : BaseAdapter
    {
        private readonly LayoutInflater _inflater;
        private readonly Context _context;
        private IList<Appointment> _appointments;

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
            get { return _appointments == null ? 0 : _appointments.Count; }
        }

        /// <summary>
        /// With a null context both fields stay null and the adapter has no inflater.
        /// </summary>
        public TimesheetItemAdapter(Context ctx)
        {
            if (ctx == null) return;

            _context = ctx;
            _inflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            if (_appointments == null) return convertView;

            Appointment appointment = _appointments[position];
            ViewHolder holder;

            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.TimesheetItem, null);
                holder = new ViewHolder()
                {
                    LblFirstLine = convertView.FindViewById<TextView>(Resource.Id.lblContactName),
                    LblSecondLine = convertView.FindViewById<TextView>(Resource.Id.lblContactRole),
                    LblDate = convertView.FindViewById<TextView>(Resource.Id.lblDate),
                    LblWorkedHours = convertView.FindViewById<TextView>(Resource.Id.lblWorkedHours)
                };
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            holder.LblFirstLine.Text = appointment.Description;
            holder.LblDate.Text = DateTimeUtils.DateToString(appointment.AppointmentDate);
            // An appointment without a folder gets an empty second line instead of a folder name.
            holder.LblSecondLine.Text = appointment.Folder != null ? appointment.Folder.Name : string.Empty;
            // Worked hours use the default ToString of TotalWorkedHours, so the format follows
            // that type and the current culture.
            holder.LblWorkedHours.Text = appointment.TotalWorkedHours.ToString();

            return convertView;
        }

        /// <summary>
        /// Keeps the list passed in and notifies the list view to rebind every row.
        /// </summary>
        public void SetItemsAndRefresh(IList<Appointment> appointments)
        {
            _appointments = appointments;
            NotifyDataSetChanged();
        }

        public Appointment this[int index]
        {
            get { return _appointments[index]; }
        }

        class ViewHolder : Java.Lang.Object
        {
            public TextView LblFirstLine;
            public TextView LblSecondLine;
            public TextView LblDate;
            public TextView LblWorkedHours;
        }
    }
}
