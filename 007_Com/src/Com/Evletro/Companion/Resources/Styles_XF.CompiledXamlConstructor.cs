/*
 * Compiled XAML resource dictionary; InitializeComponent loads the resources defined in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Styles_XF : ResourceDictionary
    {
        public Styles_XF()
        {
            InitializeComponent();
        }
    }
}
