/*
 * Partial ResourceDictionary whose constructor loads the resources declared in its paired XAML.
 */
using Xamarin.Forms;


namespace Com.Evletro.ElbeZa.Resources
{
	public partial class Styles_XF : ResourceDictionary
	{
		public Styles_XF()
		{
			// Without this call the dictionary stays empty.
			InitializeComponent();
		}
	}
}
