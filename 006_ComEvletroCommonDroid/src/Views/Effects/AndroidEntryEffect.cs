/*
 * Adjusts the native EditText behind a Forms Entry when the effect is attached. Depending on the
 * attached properties, it adds a clear icon at the end of the field, turns off keyboard
 * suggestions, tints the underline, and centres the text vertically. OnDrawableTouchListener works
 * with the icon: it finds the icon on the same side the effect placed it, which depends on
 * Layout_RTL, and clears the text when a touch ends over it. OnDetached undoes nothing, so changes
 * stay on the control.
 */
using System;
using Android.App;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Text;
using Android.Graphics;
using Android.Content;
using AndroidX.Core.Content;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Effects;
using Java.Lang;
using Android.Views;
using Com.Evletro.Common.Droid.Util;
using Color=System.Drawing.Color;

namespace Com.Evletro.Common.Droid.Views.Effects
{
    /// <summary>
    /// Implementation specific for Android entry effects.
    /// </summary>
    public class AndroidEntryEffect : PlatformEffect
    {
        /// <summary>
        /// Override method for when a element is attached.
        /// Will invoked ConfigureControl
        /// </summary>
        protected override void OnAttached()
        {
            // The control is set up only once, on attach; later property changes do not reapply
            // these settings.
            ConfigureControl();
        }

        /// <summary>
        /// Override method for when a element is detached.
        /// </summary>
        protected override void OnDetached()
        {
        }

        /// <summary>
        /// Configure how the native control will behave.
        /// </summary>
        private void ConfigureControl()
        {
            // The cast assumes the effect is attached to an Entry whose native control is an
            // EditText.
            EditText editText = (EditText) Control;
                
            // Supplies the pixel density used to size the icon and the OS version used to gate the
            // tint.
            AndroidDeviceAndAppInfo deviceAndAppInfo = new AndroidDeviceAndAppInfo();
  
            // The clear icon is only added when the effect asks for it. The default drawable name
            // is toolbar_close, and a EvletroEntry can name another one.
            if(EntryEffect.GetHasClearTextIcon(Element) == true)
            {
                // Plain entries use this drawable; an EvletroEntry replaces it with its own
                // ClearTextIcon name.
                string clearTextIcon = "toolbar_close";
                
                if (Element is EvletroEntry)
                {
                    clearTextIcon = ((EvletroEntry)Element).ClearTextIcon;
                }
                
                // GetIdentifier returns 0 when no drawable has that name, so the check below skips
                // the icon and the touch listener.
                int resID=editText.Context.Resources.GetIdentifier (clearTextIcon , "drawable", editText.Context.PackageName);
                
                if (resID>0)
                {
                    Drawable iconDrawable = AndroidX.Core.Content.ContextCompat.GetDrawable(editText.Context, resID);
                    
                    if (AppConfig.Instance.Layout_RTL == false)
                    {
                        // The icon is 16 dp square; for example, a density of 2 gives 32×32
                        // pixels.
                        iconDrawable.SetBounds (0, 0, (int)(16 * deviceAndAppInfo.PixelDensity), (int)(16 * deviceAndAppInfo.PixelDensity)); 
                        // Slot 2 is the right side, and OnDrawableTouchListener reads the same
                        // slot when the layout is not RTL.
                        editText.SetCompoundDrawables (null, null, iconDrawable, null);
                    }
                    else
                    {
                        iconDrawable.SetBounds (0, 0,  (int)(16 * deviceAndAppInfo.PixelDensity), (int)(16 * deviceAndAppInfo.PixelDensity)); 
                        // In RTL the icon goes into slot 0, the left side, which the touch
                        // listener then checks instead.
                        editText.SetCompoundDrawables (iconDrawable, null, null, null);
                    }

                    // The listener is attached only when an icon was found, so fields without one
                    // keep the normal touch handling.
                    editText.SetOnTouchListener(new OnDrawableTouchListener ());
                }
            }

            // Suggestions are turned off only for non-password entries that have no autocomplete
            // and use the default or text keyboard; other keyboards keep their input type.
            if (EntryEffect.GetIsAutoComplete(Element) == false && ((Entry)Element).IsPassword == false)
            {
                if (((Entry)Element).Keyboard == Keyboard.Default || ((Entry)Element).Keyboard == Keyboard.Text)
                {
                    // Assigning the flag replaces the whole previous InputType value.
                    editText.InputType = InputTypes.TextFlagNoSuggestions;
                }
            }

            editText.Gravity = GravityFlags.CenterVertical; 

            // GetBackgroundTintList and SetBackgroundTintList are not available for Android < 5.x
            if (int.Parse(deviceAndAppInfo.OSVersionCode) >= (int)Android.OS.BuildVersionCodes.Lollipop)
            {
                // Four state sets are all given the same colour below, so the underline tint does
                // not change when the field is enabled, disabled or pressed.
                int[][] states = new int[][] { 
                    new int[] {Android.Resource.Attribute.StateEnabled}, 
                    new int[] {-Android.Resource.Attribute.StateEnabled}, 
                    new int[] {-Android.Resource.Attribute.StateChecked}, 
                    new int[] {Android.Resource.Attribute.StatePressed}};	                                          

                Android.Graphics.Color bottomLineColor = ((Entry)Element).TextColor.ToAndroid();
                if (EntryEffect.GetHasUnderline(Element) == false)
                {
                    // Without an underline, the line is tinted in the background colour so that it
                    // blends into the field.
                    bottomLineColor = ((Entry)Element).BackgroundColor.ToAndroid();
                }
                int[] colors = new int[] { bottomLineColor, bottomLineColor, bottomLineColor, bottomLineColor	};	                                              

                ColorStateList colorStateList = new ColorStateList(states, colors);                      
                editText.BackgroundTintList = colorStateList;
            }

            // Focusing the field selects its text, so typing replaces it.
            editText.SetSelectAllOnFocus (true);
            
            editText.RequestLayout();
            // A new layout and a queued redraw make the new drawables, gravity and tint show at
            // once.
            editText.PostInvalidate();
        }
    }
    
    /// <summary>
    /// Clears the text of an <see cref="EditText"/> when its clear icon is touched.
    /// </summary>
    public class OnDrawableTouchListener : Java.Lang.Object, Android.Views.View.IOnTouchListener
    {
        /// <summary>
        /// Screen coordinates of the view are subtracted from the raw touch point. Example: a view
        /// at screen x 100 touched at RawX 380 gives a relative x of 280.
        /// </summary>
        protected Xamarin.Forms.Point GetRelativePosition(Android.Views.View v, MotionEvent e)
        {
            int[] coordinates = new int[2];
            // get the coordinates of the view
            v.GetLocationOnScreen(coordinates); 
            // get the touch event coordinates and convert them so they are
            // relative to the view
            float absoluteX = e.RawX;  
            float absoluteY = e.RawY;  
            float relativeX = absoluteX -  coordinates[0];  
            float relativeY = absoluteY -  coordinates[1];
            return new Xamarin.Forms.Point((int)relativeX, (int)relativeY);
        }

        public bool OnTouch (Android.Views.View v, MotionEvent e)
        {
            // Only the finger-lift event is handled, so a tap clears the text once and a drag or
            // press-down has no effect.
            if (v is EditText && e.Action == MotionEventActions.Up) 
            {
                EditText editText = (EditText)v;
                
                // Index 0 is the left drawable and 2 the right, matching where ConfigureControl
                // placed the icon.
                Drawable drawable = AppConfig.Instance.Layout_RTL ? editText.GetCompoundDrawables()[0] : editText.GetCompoundDrawables()[2];

                if(drawable != null)
                {
                    Xamarin.Forms.Point relativePosition = GetRelativePosition(editText, e);

                    if (AppConfig.Instance.Layout_RTL == false)
                    {
                        // Example: with Right 600 and an icon 32 px wide, touches at x 568 or more
                        // clear the text.
                        if(relativePosition.X >= (editText.Right - drawable.Bounds.Width()))
                        {
                            editText.Text = string.Empty;
                            return true;
                        }
                    }
                    else
                    {
                        // In RTL, touches from the left edge up to the icon width clear the text.
                        if (relativePosition.X <= editText.Left + System.Math.Abs(drawable.Bounds.Width()))
                        {
                            editText.Text = string.Empty;
                            return true;
                        }
                    }
                }         
            }
			
            // Returning false lets the EditText handle the touch itself, for example to place the
            // cursor.
            return false;
        }
    }
}
