/*
 * When attached, switches the Java default locale and the application resources' configuration to
 * the two-letter language of I18n.CULTURE.
 */
using Android.App;
using Java.Util;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Common.Droid.Common.Views.Effects
{
    //https://stackoverflow.com/questions/56359480/overriding-new-datepicker-setting-android-xamarin/57201980#57201980
    public class AndroidDatePickerEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            ConfigureControl();
        }

        protected override void OnDetached()
        {
        }

        private void ConfigureControl()
        {
            var locale = new Locale(Com.Evletro.Common.I18n.I18n.CULTURE.TwoLetterISOLanguageName);
            // Locale.Default is process-wide, so this affects all later locale-dependent
            // formatting, and the empty OnDetached leaves it in place.
            Locale.Default = locale;                                  
            var config = Application.Context.Resources.Configuration;
            config.Locale = locale;                                   
            Application.Context.Resources.UpdateConfiguration(config, null);
        }
    }
}
