/*
 * A search bar subclass that adds nothing to Xamarin.Forms SearchBar.
 */
using Xamarin.Forms;
namespace Com.Evletro.Companion.Views
{
    public class EvletroSearchBar : SearchBar
    {
        public EvletroSearchBar()
        {
        }
    }
}
