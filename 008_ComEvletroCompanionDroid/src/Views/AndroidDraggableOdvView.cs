/*
 * Draws one tile of the drag-and-drop grid: an inflated layout with an icon and a label for a
 * favourite, or an empty placeholder when the entry is a dummy. SetUpPointInfo fills the tile from
 * DraggableOdv and sets the background for the given mode. Each Drag* method first calls it and
 * then picks a background for its drag state. DragStart marks the tile as dragged, and the adapter
 * skips refreshing it until SetUpPointInfo runs again and clears the flag.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Template.Page;

namespace Com.Evletro.Companion.Droid.Views
{
    public class AndroidDraggableOdvView : FrameLayout
    {
        View _mainView;

        ImageView _icon;
        TextView _label;
        ViewGroup _parent;

        /// <summary>
        /// Reassigned by the adapter on each bind; its Index is the grid position written into the
        /// drag clip label.
        /// </summary>
        public DraggableFavouriteOdv DraggableOdv { get; set; }

        public bool Dragging { get; private set; }

        public AndroidDraggableOdvView(Context context, DraggableFavouriteOdv odv, ViewGroup parent) : base(context)
        {
            _parent = parent;
            DraggableOdv = odv;

            this.Initialize() ;
        }

        public AndroidDraggableOdvView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize();
        }
        public AndroidDraggableOdvView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.Initialize();
        }


        private void Initialize()
        {
            LayoutInflater inflater = LayoutInflater.From(this.Context);
            // Inflated against _parent only for layout parameters and not attached to it; it is
            // added to this FrameLayout at the end of Initialize.
            _mainView = inflater.Inflate(Resource.Layout.view_draggable_odv, _parent, false);

            _icon = _mainView.FindViewById<ImageView>(Resource.Id.draggable_odv_icon);
            _label = _mainView.FindViewById<TextView>(Resource.Id.draggable_odv_name);

            if (DraggableOdv.Odv.IsDummy)
            {
                _mainView.SetBackgroundColor(Color.Transparent);
            }

            this.SetUpPointInfo();

            this.AddView(_mainView);
        }

        public void SetUpPointInfo()
        {
            this.SetUpPointInfo(false);
        }

        internal void SetUpPointInfo(bool isOnEditMode)
        {
            if (DraggableOdv.Odv.IsDummy)
            {
                // Invisible rather than Gone keeps the tile's space, so a dummy still occupies its
                // grid cell.
                _icon.Visibility = ViewStates.Invisible;
                _label.Visibility = ViewStates.Invisible;
            }
            else
            {
                _icon.Visibility = ViewStates.Visible;

                // Cropped profile images come as bytes; when none are found the icon keeps
                // whatever image it showed before.
                if (DraggableOdv.Odv.IconName.StartsWith(ImageHelper.CROPPED_IMAGE_PREFIX))
                {
                    byte[] croppedImageBytes = ImageHelper.GetCroppedProfileImage(DraggableOdv.Odv.IconName);

                    if (croppedImageBytes != null)
                    {
                        var bitmap = BitmapFactory.DecodeByteArray(croppedImageBytes, 0, croppedImageBytes.Length);
                        _icon.SetImageBitmap(bitmap);
                    }
                }
                else
                {
                    // Looks up the drawable by name in the package; GetIdentifier gives 0 when no
                    // drawable has that name.
                    var resourceID = this.Resources.GetIdentifier(
                        ImageHelper.ANDROID_PACKAGE + ":drawable/" + DraggableOdv.Odv.IconName, null, null);

                    _icon.SetImageResource(resourceID);
                }
                // Restores full opacity after DragStart dimmed the icon to half.
                _icon.Alpha = 1f;

                _label.Visibility = ViewStates.Visible;
                // Falls back to FullName when Label is null, empty or whitespace.
                _label.Text = !string.IsNullOrWhiteSpace(this.DraggableOdv.Odv.Label) ? this.DraggableOdv.Odv.Label : this.DraggableOdv.Odv.FullName;
                _label.SetTextColor(Color.Black);
            }

            _mainView.SetBackgroundResource(isOnEditMode ? Resource.Drawable.rounded_rect_draggable_edit_mode : Resource.Drawable.rounded_rect_draggable);

            // Workaround in order to not stop dragging event if the view will be recreated
            Dragging = false;
        }

        public void DragEntered(bool isOnEditMode)
        {
            this.SetUpPointInfo();

            
            // Outside edit mode a dummy keeps the plain background, matching the adapter, which
            // refuses drops on dummies then; every other case shows the selected background.
            if (DraggableOdv.Odv.IsDummy)
            {
                _mainView.SetBackgroundResource(!isOnEditMode ? Resource.Drawable.rounded_rect_draggable : Resource.Drawable.rounded_rect_draggable_selected);
            }
            else
            {
                _mainView.SetBackgroundResource(Resource.Drawable.rounded_rect_draggable_selected);
            }
        }

        public void DragExited(bool isOnEditMode)
        {
            // Always reset. Even if the app idles for a short time and then
            // drag of view again is initiated, View contents are restored to original
            this.SetUpPointInfo();

            // Puts back the background the tile has outside a drag in the given mode.
            if (DraggableOdv.Odv.IsDummy)
            {
                _mainView.SetBackgroundResource(isOnEditMode ? Resource.Drawable.rounded_rect_draggable_edit_mode : Resource.Drawable.rounded_rect_draggable);
            }
            else
            {
                _mainView.SetBackgroundResource(!isOnEditMode ? Resource.Drawable.rounded_rect_draggable : Resource.Drawable.rounded_rect_draggable_edit_mode);
            }
        }

        public void DragDrop()
        {
            this.SetUpPointInfo();

            // After a drop the target shows its resting background: dummies the edit-mode one,
            // other tiles the plain one.
            if (DraggableOdv.Odv.IsDummy)
            {
                _mainView.SetBackgroundResource(Resource.Drawable.rounded_rect_draggable_edit_mode);
            }
            else
            {
                _mainView.SetBackgroundResource(Resource.Drawable.rounded_rect_draggable);
            }
        }

        /// <summary>
        /// Called on every tile when a drag ends, restoring content and opacity before choosing a
        /// background.
        /// </summary>
        public void DragStop()
        {
            this.SetUpPointInfo();

            if (DraggableOdv.Odv.IsDummy && this.IsInEditMode)
            {
                _mainView.SetBackgroundResource(Resource.Drawable.rounded_rect_draggable_edit_mode);
            }
            else
            {
                _mainView.SetBackgroundResource(Resource.Drawable.rounded_rect_draggable);
            }
        }

        public void DragStart()
        {
            // The adapter skips refreshing a tile with this flag set, so the dimmed icon stays
            // while the drag lasts.
            Dragging = true;   
            _icon.Alpha = 0.5f;
        }
    }
}
