/*
 * Provides a titled box that holds a vertical list of editable rows. The add button only raises
 * OnAddButtonClicked, and rows enter the box only through AddItem, which animates them in and
 * links the favourite icons of key-value rows. GetItems returns only the rows worth keeping, and
 * GetAllItems returns every child.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using Core;
using Domain;

namespace CommonDroid.Views
{
    public sealed class EditorBoxView : LinearLayout
    {
        /// <summary>
        /// Raised with no arguments on each add-button click, and only if someone has subscribed.
        /// </summary>
        public event Action OnAddButtonClicked; 
        private string _title;
        private LinearLayout _contentLayout;

        public EditorBoxView(Context ctx, string title) : base(ctx)
        {
            _title = title;
            InflateView(ctx);
        }

        public EditorBoxView(Context ctx, IAttributeSet attributeSet, string title) : base(ctx, attributeSet)
        {
            _title = title;
            InflateView(ctx);
        }

        public EditorBoxView(Context ctx, IAttributeSet attributeSet, int defStyle, string title) : base(ctx, attributeSet, defStyle)
        {
            _title = title;
            InflateView(ctx);  
        }
        
        private void InflateView(Context ctx)
        {
            var inflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            // Inflating with this view as the root attaches the layout's children to the box, so
            // the FindViewById calls below can find them.
            inflater.Inflate(Resource.Layout.editor_box_view, this);
            
            var txtTitle = FindViewById<TextView>(Resource.Id.txtTitle);
            txtTitle.Text = _title;

            var btnAdd = FindViewById(Resource.Id.addButton);
            btnAdd.Click += (sender, e) =>
            {
                OnAddButtonClicked?.Invoke();
            };
            
            _contentLayout = FindViewById<LinearLayout>(Resource.Id.expandableLayout);
        }

        /// <summary>
        /// Declared with new, so it runs only when called through an EditorBoxView reference, and a
        /// call through View or IDisposable goes to the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            if (_contentLayout != null)
            {
                _contentLayout.Dispose();
                _contentLayout = null;
            }

            OnAddButtonClicked = null;
            _title = null;
            base.Dispose();
        }

        public void AddItem(View item)
        {
            // Expand runs before AddView, so the row is already visible and growing from zero
            // height when it joins the container.
            AnimationUtils.Expand(item, Resources.GetInteger(Resource.Integer.animation_duration));
            
            if (item is KeyValueEditView keyValueEditView)
            {
                keyValueEditView.ImgFavourite.Click += (sender, e) =>
                {
                    // Clears the flag on every key-value child, this one included, and then sets
                    // it here, so the clicked row ends up as the only favourite.
                    GetAllItems().ForEach(i =>
                    {
                       if (i is KeyValueEditView view) view.IsFavourite = false;
                    });
                    keyValueEditView.IsFavourite = true;
                };
            }
            
            _contentLayout.AddView(item);
        }

        public List<View> GetItems()
        {
            var items = new List<View>();
            
            for (var i = 0; i < _contentLayout.ChildCount; i++)
            {
                var child = _contentLayout.GetChildAt(i);
                // Every child must implement EditView, or this cast throws. Deleted rows stay in
                // the container after they collapse, so they are filtered out here.
                var childEditorView = (EditView) child;
                if(childEditorView.IsEmpty || childEditorView.ToDelete) continue;
                items.Add(child);
            }

            return items;
        }

        public List<View> GetAllItems()
        {
            var items = new List<View>();
            
            for (var i = 0; i < _contentLayout.ChildCount; i++)
            {
                var child = _contentLayout.GetChildAt(i);
                items.Add(child);
            }

            return items;
        }

        public void RemoveAllItems()
        {
            _contentLayout.RemoveAllViews();
        }
    }
}
