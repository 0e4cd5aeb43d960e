/*
 * Shows contacts in item_contact rows. Each row has a letter header that appears only where the
 * initial changes from the previous row, and the adapter keeps an alphabet section index for the
 * ListView's fast scroller. Both the headers and the index use ToAlphabetIndexerString, so headers
 * group correctly only when the list is sorted by that string. GetView fills the name, last name,
 * company and the first address's phone number into the holder's labels. NotifyDataSetChanged
 * rebuilds the index before notifying, and Dispose clears the inflater, the list and the index.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CommonDroid.Extensions;
using CommonDroid.Utils;
using Domain;
using Java.Lang;
using Object = Java.Lang.Object;

namespace CommonDroid.Adapters
{
    /// <summary>
    /// Contact list with one letter header per initial and an alphabet section index used for fast
    /// scrolling.
    /// </summary>
    public sealed class ContactItemAdapter : BaseAdapter, Android.Widget.ISectionIndexer
    {
        /// <summary>
        /// Not readonly because Dispose disposes it and sets it to null.
        /// </summary>
        private LayoutInflater _inflater;
        private Context _context;
        /// <summary>
        /// The caller's list instance, read live by Count, GetView and every index rebuild.
        /// </summary>
        private IList<Contact> _contacts;
        /// <summary>
        /// Built from the constructor's list and replaced on each NotifyDataSetChanged. It is null
        /// after Dispose, so the section methods then throw.
        /// </summary>
        private AlphabetSectionsIndexer<Contact> _alphabetSectionsIndexer;

        /// <summary>
        /// Stored in the row's Tag so that recycled rows skip the FindViewById lookups.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView LblName;
            public TextView LblLastName;
            public TextView LblEmail;
            public TextView LblPhone;
            public TextView LblCompany;
            public TextView LblHeader;
        }

        /// <summary>
        /// The row id is simply its position. GetItem below always returns null.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Zero once Dispose has cleared the list.
        /// </summary>
        public override int Count
        {
            get
            {
                if (_contacts != null)
                    return _contacts.Count;
                else
                    return 0;
            }
        }

        public override Object GetItem(int position)
        {
            return null;
        }

        public ContactItemAdapter(Context ctx, IList<Contact> items)
        {
            _context = ctx;
            _contacts = items;
            // There is no null check, so a null context throws here.
            _inflater = (LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService);
            // Keyed on the same string as the letter headers, so the fast-scroll sections line up
            // with the visible headers.
            _alphabetSectionsIndexer = new AlphabetSectionsIndexer<Contact>(_contacts, (c) => c.ToAlphabetIndexerString());
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Indexes the list before any null check, so GetView throws if the list is null.
            var contact = _contacts[position];
            ViewHolder ret;
            if (convertView == null)
            {
                // Inflated against the parent with attachToRoot false, so the layout's root
                // parameters apply while the ListView attaches the row itself.
                convertView = _inflater.Inflate(Resource.Layout.item_contact, parent, false);

                ret = new ViewHolder
                {
                    LblName = convertView.FindViewById<TextView>(Resource.Id.txt_second_line),
                    LblLastName = convertView.FindViewById<TextView>(Resource.Id.txt_l_n),
                    LblEmail = convertView.FindViewById<TextView>(Resource.Id.txt_email),
                    LblPhone = convertView.FindViewById<TextView>(Resource.Id.txt_phone),
                    LblCompany = convertView.FindViewById<TextView>(Resource.Id.txt_company),
                    LblHeader = convertView.FindViewById<TextView>(Resource.Id.lbl_header)
                };

                convertView.Tag = ret;
            }
            else
                ret = (ViewHolder)convertView.Tag;

            // Throws if the index string is empty. Lowercase and uppercase initials share one
            // header because the comparison below ignores case.
            string firstLetter = contact.ToAlphabetIndexerString().Substring(0, 1).ToUpper();
            // The first row always shows a header.
            if (position == 0)
            {
                ret.LblHeader.Visibility = ViewStates.Visible;
                ret.LblHeader.Text = firstLetter;
            }
            else
            {
                // Example: a previous index string "adams" and a current first letter "A" match,
                // so the header is hidden. "Brown" after "adams" shows a new "B" header.
                if (!_contacts[position - 1].ToAlphabetIndexerString().StartsWith(firstLetter, StringComparison.OrdinalIgnoreCase))
                {
                    ret.LblHeader.Visibility = ViewStates.Visible;
                    ret.LblHeader.Text = firstLetter;
                }
                else
                    ret.LblHeader.Visibility = ViewStates.Gone;
            }

            // The labels are cleared explicitly so that recycled rows do not show the previous
            // contact's company or phone.
            ret.LblName.SetTextIfExists(contact.Name, null);
            ret.LblLastName.SetTextIfExists(contact.LastName, null);

            ret.LblPhone.Text = string.Empty;
            ret.LblCompany.Text = string.Empty;
            ret.LblEmail.Text = string.Empty;

            // Once true, this means the company is already in LblCompany. The first phone number
            // then moves into the email label; with no company, the phone takes the company slot.
            bool hasCompany = false;
            // Example: company "Acme" with phone "555" shows Acme in the company label and 555 in
            // the email label. With no company, 555 goes into the company label and the email
            // label stays empty.
            if (!string.IsNullOrEmpty(contact.Company))
            {
                ret.LblCompany.Text = contact.Company;
                hasCompany = true;
            }

            // Only the first address is read. Any further addresses are not shown.
            if (contact.Addresses != null && contact.Addresses.Count > 0)
            {
                if (!hasCompany)
                {
                    ret.LblCompany.Text = contact.Addresses[0].PhoneNumber;
                }
                else
                {
                    ret.LblEmail.Text = contact.Addresses[0].PhoneNumber;
                }
            }

            return convertView;
        }

        /// <summary>
        /// Rebuilt from the current _contacts before notifying, so the ListView's section queries
        /// after the refresh see positions that match the rows.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            _alphabetSectionsIndexer = new AlphabetSectionsIndexer<Contact>(_contacts, (c) => c.ToAlphabetIndexerString());
            base.NotifyDataSetChanged();
        }

        public Object[] GetSections()
        {
            return _alphabetSectionsIndexer.GetSections();
        }

        public int GetPositionForSection(int section)
        {
            return _alphabetSectionsIndexer.GetPositionForSection(section);
        }

        public int GetSectionForPosition(int position)
        {
            return _alphabetSectionsIndexer.GetSectionForPosition(position);
        }

        /// <summary>
        /// A second call skips the inflater, because the first call set it to null.
        /// </summary>
        public void Dispose()
        {
            if (_inflater != null)
            {
                _inflater.Dispose();
                _inflater = null;
            }

            _context = null;
            _contacts = null;

            _alphabetSectionsIndexer = null;
        }
    }
}
