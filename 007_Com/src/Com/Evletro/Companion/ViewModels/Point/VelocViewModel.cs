/*
 * Turns one Veloc into the icon, the texts and the colour of a live vehicle entry on the map,
 * reading each value from the Veloc on every access. The delay text and colour both come from the
 * app's realtime customizer.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.Util;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Point
{
    /// <summary>
    /// A vehicle shown live on the map: line, direction, its delay and when it last reported.
    /// </summary>
    public class VelocViewModel : ViewModel
    {
        public static new Type TEMPLATE_TYPE = typeof(VelocViewModel);

        public static VelocViewModel CreateInstance(Veloc veloc)
        {
            // Passes the vehicle to the one-argument constructor, so a replacement TEMPLATE_TYPE
            // needs a constructor that takes a Veloc.
            return (VelocViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { veloc });
        }

        public VelocViewModel(Veloc veloc)
        {
            Veloc = veloc;
        }

        public Veloc Veloc { get; private set; }

        public ImageSource IconSource
        {
            // The icon name is 'mot_' followed by the vehicle's mode value.
            get { return ImageHelper.GetImageSource("mot_" + Veloc.Mot); }
        }

        public string Description
        {
            // Without a direction, only the line text is shown.
            get { return string.IsNullOrEmpty(Veloc.Direction) ? Veloc.LineText : Veloc.LineText + " " + Veloc.Direction; }
        }

        public bool IsRealtimeVisible
        {
            get { return Veloc.IsRealtimeAvailable; }
        }

        public string RealtimeText
        {
            get { return CompanionAppConfig.Instance.RealtimeCustomizer.GetRealtimeString(Veloc.Delay); }
        }

        public Color RealtimeColor
        {
            get { return CompanionAppConfig.Instance.RealtimeCustomizer.GetRealtimeColor(Veloc.Delay); }
        }

        public bool IsLastUpdateTextVisible
        {
            // A default timestamp hides the line, which would otherwise show 00:00.
            get { return Veloc.TimeStamp != default(DateTime); }
        }

        public string LastUpdateText
        {
            get { return I18n.Get("Veloc_LastUpdate") + " " + Veloc.TimeStamp.ToString("HH:mm"); }
        }
    }
}
