/*
 * Runs the XAML initialization, then swaps in an empty Grid as the page content; the appearing
 * hook only defers to the base page.
 */
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class TestPage : EvletroContentPage
    {
        public TestPage()
        {
            InitializeComponent();

            Grid container = new Grid();
            this.Content = container;
        }

        #region Page LifeCycle

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        #endregion
    }
}
