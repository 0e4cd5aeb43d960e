/*
 * List adapter for the people linked to a case, split into resources and subjects, with each
 * group's header shown only on its first row. Rows reuse recycled views through a ViewHolder kept
 * in the view's Tag. GetItem returns null, so callers read the list they passed in, not the
 * adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Domain;
using Android.Widget;
using Android.Views;

namespace CommonDroid.Adapters
{
    public class CaseReferentItemAdapter : BaseAdapter
    {
        private readonly LayoutInflater _inflater;
        private Context _context;    
        private IList<CaseReferent> _caseReferents;
        private string _resourcesText;
        private string _subjectsText;
        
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
            get { return _caseReferents == null ? 0 : _caseReferents.Count; }
        }

        /// <summary>
        /// With a null context the constructor returns early, leaving the list null, so Count is 0
        /// and GetView only hands back convertView.
        /// </summary>
        public CaseReferentItemAdapter(Context ctx, IList<CaseReferent> items)
        {
            if (ctx == null) return;

            _context = ctx;
            _caseReferents = items;

            _inflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;

            _resourcesText = ctx.GetString(Resource.String.resources);
            _subjectsText = ctx.GetString(Resource.String.subjects);
        }
       
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            if (_caseReferents == null) return convertView;

            var caseReferent = _caseReferents[position];
            ViewHolder holder;

            // A new row is inflated without a parent and its views are looked up once; recycled
            // rows get them back from the Tag.
            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.CaseReferentItem, null);
                holder = new ViewHolder
                {
                    LblName = convertView.FindViewById<TextView>(Resource.Id.lblContactName),
                    LblDescription = convertView.FindViewById<TextView>(Resource.Id.lblContactRole),
                    LblRole = convertView.FindViewById<TextView>(Resource.Id.lblContactJob),
                    LblHeader = convertView.FindViewById<TextView>(Resource.Id.lblHeader),
                    ImgRightArrow = convertView.FindViewById<View>(Resource.Id.rightArrowImageView)
                };
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            holder.LblName.Text = string.IsNullOrEmpty(caseReferent.Name) ? string.Empty : caseReferent.Name;
            holder.LblDescription.Text = string.IsNullOrEmpty(caseReferent.Description) ? string.Empty : caseReferent.Description;
            // Resources show no role; other referents get a localized role from
            // GetRoleDescription. The arrow is visible only for a non-resource with a linked
            // contact.
            holder.LblRole.Text = caseReferent.IsResource ? string.Empty : GetRoleDescription(caseReferent.Role);
            holder.ImgRightArrow.Visibility = caseReferent.IsResource || !caseReferent.HasLinkedContact ? ViewStates.Invisible : ViewStates.Visible;

            holder.LblHeader.Text = caseReferent.IsResource ? _resourcesText : _subjectsText;

            // Each row carries the header, but it is visible only at the first index of its group.
            // For example, with [subject A, subject B, resource C], the subjects header shows at
            // position 0 and the resources header at 2, while position 1 hides it. First cannot
            // fail here because the current item matches its own filter.
            if (caseReferent.IsResource)
            {
                var firstCaseReferent = _caseReferents.First(i => i.IsResource);
                var firstIndex = _caseReferents.IndexOf(firstCaseReferent);
                holder.LblHeader.Visibility = position == firstIndex ? ViewStates.Visible : ViewStates.Gone;
            }
            if (!caseReferent.IsResource)
            {
                var firstCaseReferent = _caseReferents.First(i => !i.IsResource);
                var firstIndex = _caseReferents.IndexOf(firstCaseReferent);
                holder.LblHeader.Visibility = position == firstIndex ? ViewStates.Visible : ViewStates.Gone;
            }

            return convertView;
        }

        /// <summary>
        /// Disposes the inflater and drops the context and list; afterwards Count is 0.
        /// </summary>
        public void Dispose()
        {
            _inflater.Dispose();
            _context = null;
            _caseReferents = null;
        }

        private string GetRoleDescription(CaseReferentRole role)
        {
            switch (role)
            {
                case CaseReferentRole.Part:
                    return _context.GetString(Resource.String.client);
                case CaseReferentRole.CounterPart:
                    return _context.GetString(Resource.String.defendant);
                case CaseReferentRole.ExternalResource:
                    return _context.GetString(Resource.String.plaintiff);
                case CaseReferentRole.InternalResource:
                    return _context.GetString(Resource.String.relatedEntity);
                default:
                    // Any role not in this switch throws, which GetView does not catch.
                    throw new Exception("CaseReferentRole localization not handled");
            }
        }

        class ViewHolder : Java.Lang.Object
        {
            public TextView LblName;
            public TextView LblDescription;
            public TextView LblRole;
            public TextView LblHeader;
            public View ImgRightArrow;
        }
    }
}
