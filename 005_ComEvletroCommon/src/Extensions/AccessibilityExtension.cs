using Xamarin.Forms;

namespace Com.Evletro.Common.Extensions
{
    /// <summary>
    /// Sets the ids and texts that UI tests and screen readers read from a view.
    /// </summary>
    public static class AccessibilityExtension
    {
        /// <summary>
        /// A null argument leaves the matching property as it is. Returns the element, so it can be
        /// chained onto an initializer.
        /// </summary>
        public static T SetAutomationProperties<T>(this T element, string accessibilityId = null, string accessibilityLabel = null, string helpText = null) where T : Element
        {
            if (element == null)
            {
                return element;
            }
            // Forms lets the id be set only once; views that refresh their texts call this again.
            if (accessibilityId != null && element.AutomationId == null)
            {
                element.AutomationId = accessibilityId;
            }
            if (accessibilityLabel != null)
            {
                AutomationProperties.SetName(element, accessibilityLabel);
            }
            if (helpText != null)
            {
                AutomationProperties.SetHelpText(element, helpText);
            }
            return element;
        }

        /// <summary>
        /// Binds the element's accessibility name to a property of its binding context.
        /// </summary>
        public static void SetAccessibilityNameBinding(this BindableObject element, string path = "AccessibilityName")
        {
            element.SetBinding(AutomationProperties.NameProperty, path);
        }
    }
}
