/*
 * Adds a 1-unit-high line in the sidebar text color under each menu item, spanning two columns in
 * row 2.
 */
using Xamarin.Forms;

namespace ElbeZa.Views
{
    public class TELVILIAMasterPageItemView : Com.Evletro.Companion.Template.Page.MasterPageItemView
    {
        public TELVILIAMasterPageItemView() : base()
        {
        }

        protected override void Init()
        {
            base.Init();
            this.RowDefinitions.Add(new RowDefinition() { Height = 1f });
            var bar = new Grid()
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["SidebarMenuPrimaryTextColor"]
            };
            bar.SetValue(Grid.ColumnSpanProperty, 2);
            bar.SetValue(Grid.ColumnProperty, 0);
            bar.SetValue(Grid.RowProperty, 2);
            this.Children.Add(bar);
        }
    }
}
