/*
 * Gives the toolbar's navigation button a spoken accessibility description after each layout of
 * the master-detail page. The button is the toolbar child ImageButton whose drawable is a
 * DrawerArrowDrawable, and its description follows that drawable's current shape.
 */
using Xamarin.Forms.Platform.Android.AppCompat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.Graphics.Drawable;
using Android.Runtime;
using Android.Graphics;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Droid.CustomPageRenderer
{
    public class AndroidMainPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.MasterDetailPageRenderer
    {

        public AndroidMainPageRenderer() : base()
        {
        }
        public AndroidMainPageRenderer(Context context) : base()
        {
        }

        /// <summary>
        /// Runs on every layout, so the description is renewed when the drawer icon switches
        /// between menu and back arrow.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                for (int i = 0; i < toolbar.ChildCount; i++)
                {
                    var view = toolbar.GetChildAt(i) as Android.Widget.ImageButton;
                    if (view?.Drawable is DrawerArrowDrawable drawerArrowDrawable)
                    {
                        // A Progress of 0 draws the three-bar icon; any other value up to 1 is
                        // treated as the arrow.
                        if (drawerArrowDrawable.Progress == 0)
                        {
                            // Hamburger Menu
                            view.ContentDescription = I18n.Get(@"Accessibility_SidebarMenu_Hamburger");
                        }
                        else
                        {
                            // Arrow
                            view.ContentDescription = I18n.Get(@"Accessibility_SidebarMenu_Arrow");
                        }
                    }
                }
            }

        }
    }
}
