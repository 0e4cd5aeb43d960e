/*
 * Shows one editable description/value pair with a delete action and an optional favourite star,
 * inflated into a RelativeLayout. Description and Value read through to their EditText fields when
 * those exist and fall back to cached strings otherwise, so they still work after Dispose. The
 * action button does not detach the row: it sets ToDelete and collapses the row to Gone, and the
 * containing editor leaves it out. The favourite flag is stored here, while the containing
 * editor's click handler makes sure only one row holds it.
 */
using System;
using Android.Content;
using Android.InputMethodServices;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using Core.Repository;
using Domain;
using Exception = System.Exception;

namespace CommonDroid.Views
{
    public class KeyValueEditView : RelativeLayout, EditView
    {
        private string _description;
        private string _value;
        
        protected EditText _edtDescription;
        protected EditText _edtValue;
        protected View _btnAction;
        /// <summary>
        /// A public field, because EditorBoxView attaches its favourite-click handler to it.
        /// </summary>
        public ImageView ImgFavourite;
        
        /// <summary>
        /// Kept for subclasses, which use it to build popups, read strings and get system services.
        /// </summary>
        protected Context _context;
        
        private bool _toDelete;
        private bool _showFavorite;
        private bool _isFavourite;
        private InputTypes _descriptionTypeEnum;
        private InputTypes _valueTypeEnum;
        
        /// <summary>
        /// Set only by the action button and never cleared, so a deleted row stays deleted.
        /// </summary>
        public bool ToDelete => _toDelete;

        public bool IsFavourite
        {
            get => _isFavourite;
            set
            {
                _isFavourite = value;
                // The image changes only once inflation has found the icon. Before that, or after
                // Dispose, only the flag changes.
                if (ImgFavourite != null && _context != null )
                {
                    if (value) 
                    {
                        ImgFavourite.SetImageResource(Resource.Drawable.favourite_yes);
                    }
                    else
                    {
                        ImgFavourite.SetImageResource(Resource.Drawable.favourite_no);                        
                    }
                }
            }
        }
        
        /// <summary>
        /// Depends only on the value field, so a row that has a description but no value still
        /// counts as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Value);

        public string Description
        {
            get
            {
                if (_edtDescription != null)
                {
                    // Refreshed from the field on every read, so the cached copy matches what the
                    // user last typed while the field exists.
                    _description = _edtDescription.Text;
                }
                return _description;
            }
            set
            {
                if (_edtDescription != null)
                {
                    _edtDescription.Text = value;
                }
                _description = value;
            }
        }
        
        public string Value
        {
            get
            {
                if (_edtValue != null)
                {
                    _value = _edtValue.Text;
                }
                return _value;
            }
            set
            {
                if (_edtValue != null)
                {
                    _edtValue.Text = value;
                }

                _value = value;
            }
        }

        public InputTypes ValueInputType
        {
            get => _valueTypeEnum;
            // Protected, so only subclasses change the keyboard type. The value is stored even
            // when the field is missing.
            protected set
            {
                _valueTypeEnum = value;
                if (_edtValue != null)
                {
                    _edtValue.InputType = value;
                }
            }
        }
        
        public InputTypes DescriptionInputType
        {
            get => _descriptionTypeEnum;
            protected set
            {
                _descriptionTypeEnum = value;
                if (_edtDescription != null)
                {
                    _edtDescription.InputType = value;
                }
            }
        }

        public KeyValueEditView(Context ctx, bool showFavorite) : base(ctx)
        {
            _context = ctx;
            _showFavorite = showFavorite;
            // _showFavorite is assigned before InflateView because InflateView reads it to decide
            // whether to hide the star.
            InflateView(ctx);
        }

        public KeyValueEditView(Context ctx, string description, string value, bool showFavorite) : base(ctx)
        {
            _context = ctx;
            _showFavorite = showFavorite;
            // Inflating first makes the Description and Value setters below write into the
            // EditTexts as well as the cache.
            InflateView(ctx);
            Description = description;
            Value = value;
        }

        public KeyValueEditView(Context ctx,  IAttributeSet attributeSet, string description, string value, bool showFavorite) : base(ctx, attributeSet)
        { 
            _context = ctx;
            _showFavorite = showFavorite;
            InflateView(ctx);
            Description = description;
            Value = value;
        }

        public KeyValueEditView(Context ctx,  IAttributeSet attributeSet, int defStyle, string description, string value, bool showFavorite) : base(ctx, attributeSet, defStyle)
        {            
            _context = ctx;
            _showFavorite = showFavorite;
            InflateView(ctx);
            Description = description;
            Value = value;
        }

        private void InflateView(Context ctx)
        {
            var inflater = (LayoutInflater) ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.KeyValueEditView, this);
            
            _edtDescription = FindViewById<EditText>(Resource.Id.edtDescription);
            
            _edtValue = FindViewById<EditText>(Resource.Id.edtValue);
            _btnAction = FindViewById(Resource.Id.btnAction);
            _btnAction.Click += (sender, e) =>
            {
                // The flag is set first, then the collapse starts. The row stays in its parent,
                // becomes Gone after the animation, and GetItems skips it.
                _toDelete = true;
                AnimationUtils.Collapse(this, Resources.GetInteger(Resource.Integer.animation_duration));
            };

            ImgFavourite = FindViewById<ImageView>(Resource.Id.imgFavourite);
            if (!_showFavorite)
            {
                // Invisible rather than Gone, so the star still takes up its space in the layout.
                ImgFavourite.Visibility = ViewStates.Invisible;
            }
        }

        public new void Dispose()
        {
            // Going through the properties clears the EditText texts while the fields still exist,
            // before they are disposed.
            Description = null;
            Value = null;
            _description = null;
            _value = null;
            if (_btnAction != null)
            {
                _btnAction.Dispose();
                _btnAction = null;
            }
            
            if (_edtValue != null)
            {
                _edtValue.Dispose();
                _edtValue = null;
            }

            if (_edtDescription != null)
            {
                _edtDescription.Dispose();
                _edtDescription = null;
            }

            if (ImgFavourite != null)
            {
                ImgFavourite.Dispose();
                ImgFavourite = null;
            }
            
            base.Dispose();
        }
    }
}
