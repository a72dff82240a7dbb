/*
 * Content page with its navigation bar hidden and a transparent background, adding no content of
 * its own.
 */
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
    public class AugmentedRealityPage : ContentPage
    {
        public AugmentedRealityPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            BackgroundColor = Color.Transparent;
        }
    }
}
