using Android.App;
using Android.Widget;
using Com.Evletro.Common.Views.Effects;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Views.Effects
{
    /// <summary>
    /// Implementation specific for Android switch effects.
    /// </summary>
    public class AndroidSwitchEffect : PlatformEffect
    {
        /// <summary>
        /// Override method for when a element is attached.
        /// Will invoked ConfigureControl
        /// </summary>
        protected override void OnAttached()
        {
            // ConfigureControl sets nothing, so attaching this effect leaves the native switch
            // unchanged.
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
        }
    }
}
