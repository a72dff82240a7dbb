/*
 * Reports whether a spoken-feedback screen reader is running. It reads the AccessibilityManager
 * from the current Forms activity and returns true only when accessibility and touch exploration
 * are both enabled and at least one enabled accessibility service gives spoken feedback.
 */
using Android.AccessibilityServices;
using Android.Content;
using Android.Views.Accessibility;
using Com.Evletro.Common.Accessibility;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Accessibility
{
    public class AndroidAccessibilityUtils : IAccessibilityUtils
    {
        public bool IsActivated()
        {
            var activity = Forms.Context as Android.App.Activity;
            var accessibilityManager = (AccessibilityManager)activity.GetSystemService(Context.AccessibilityService);

            if (accessibilityManager != null && accessibilityManager.IsEnabled && accessibilityManager.IsTouchExplorationEnabled)
            {
                var installedServices = accessibilityManager.InstalledAccessibilityServiceList;
                var enabledServices = accessibilityManager.GetEnabledAccessibilityServiceList(FeedbackFlags.AllMask);

                // Only services that give spoken feedback count, so a touch-exploration service
                // without speech leaves the result false.
                var services = accessibilityManager.GetEnabledAccessibilityServiceList(FeedbackFlags.Spoken);
                
                var isActivated = accessibilityManager.IsEnabled && services != null && services.Count > 0;
    
                return isActivated;
            }

            return false;
        }
    }
}
