/*
 * Shows a list of checkable entries, each a pair of a value and its checked flag, and provides
 * section letters for fast scrolling through an AlphabetSectionsIndexer. The converter supplies
 * each checkbox label, while the indexer groups entries by the value's ToString, so labels and
 * sections can differ. NotifyDataSetChanged rebuilds the indexer, so sections follow changes to
 * the list.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using Core.Utils;
using Java.Lang;

namespace CommonDroid.Adapters
{
    public sealed class CheckBoxListAdapter<T> : BaseAdapter, Android.Widget.ISectionIndexer
    {
        private LayoutInflater _inflater;
        private Context _context;
        /// <summary>
        /// First holds the value and Second holds the checked flag; GetView only reads the flag and
        /// writes no checkbox change back into the pair.
        /// </summary>
        private IList<Pair<T, bool>> _items;
        private Func<T, string> _itemConverter;



        private AlphabetSectionsIndexer<Pair<T, bool>> _alphabetSectionsIndexer;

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
                if (_items != null)
                    return _items.Count;
                else return 0;
            }
        }

        private class ViewHolder : Java.Lang.Object
        {
            public CheckBox CheckBox;
        }

        public CheckBoxListAdapter(Context ctx, IList<Pair<T, bool>> items, Func<T, string> itemConverter)
        {
            _context = ctx;
            _items = items;
            _itemConverter = itemConverter;
            _inflater = (LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService);

            // Sections come from First.ToString(), not from itemConverter, so a value whose label
            // and ToString differ may be filed under another letter.
            _alphabetSectionsIndexer = new AlphabetSectionsIndexer<Pair<T, bool>>(items, kv => kv.First.ToString());
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            ViewHolder ret;
            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.item_checkbox_list, null);

                ret = new ViewHolder
                {
                    CheckBox = convertView.FindViewById<CheckBox>(Resource.Id.cb_text)
                };

                convertView.Tag = ret;
            }
            else
                ret = (ViewHolder)convertView.Tag;



            // With no entries the row stays as inflated or recycled, without label or check state.
            if (_items != null && _items.Count > 0)
            {
                var pair = _items[position];

                ret.CheckBox.Text = _itemConverter(pair.First);
                ret.CheckBox.Checked = pair.Second;
            }

            return convertView;
        }

        /// <summary>
        /// Only drops references, so Count becomes 0; no view or indexer is released explicitly.
        /// </summary>
        public void Dispose()
        {
            _inflater = null;
            _context = null;
            _items = null;
            _itemConverter = null;

            _alphabetSectionsIndexer = null;
        }

        /// <summary>
        /// The indexer is rebuilt before the base call, so views that ask for sections during the
        /// refresh see the new grouping.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            _alphabetSectionsIndexer = new AlphabetSectionsIndexer<Pair<T, bool>>(_items, c => c.First.ToString());

            base.NotifyDataSetChanged();
        }

        public Java.Lang.Object[] GetSections()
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
    }
}
