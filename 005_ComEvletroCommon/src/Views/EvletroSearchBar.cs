/*
 * Search bar subclass that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public class EvletroSearchBar: SearchBar
    {
        public EvletroSearchBar()
        {
        }
    }
}
