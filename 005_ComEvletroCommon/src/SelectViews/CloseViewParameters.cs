/*
 * Property bag for a closable view, holding its title, close command and content, with header
 * colors defaulting to white and black and a fixed close icon name.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.SelectViews
{
    public class CloseViewParameters
    {
        public string Title { get; set; }
        public Command CloseCommand { get; set; }
        public View ContentView { get; set; }
        public Color HeaderBackgroundColor { get; set; } = Color.White;
        public Color HeaderTextColor { get; set; } = Color.Black;
        public string CloseIconName { get; set; } = "bottom_view_close";
    }
}
