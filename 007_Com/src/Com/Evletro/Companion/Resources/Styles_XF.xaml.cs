/*
 * Xamarin.Forms resource dictionary whose entries come from its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Resources
{
    public partial class Styles_XF : ResourceDictionary
    {
        public Styles_XF()
        {
            // Populates this dictionary from the XAML markup.
            InitializeComponent();
        }
    }
}
