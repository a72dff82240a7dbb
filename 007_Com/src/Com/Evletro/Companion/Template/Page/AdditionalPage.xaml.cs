/*
 * XAML-compiled content page whose constructor loads its markup; OnAppearing adds nothing beyond
 * the base behaviour.
 */
using Com.Evletro.Common.Page;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Template.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdditionalPage : EvletroContentPage
    {
        public AdditionalPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }
}
