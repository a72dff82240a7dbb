    /*
     * Builds the settings label as a word-wrapping, centred label using the "LabelSmallStyle"
     * resource.
     */
    using Xamarin.Forms;

namespace ElbeZa.Views
{
    public class TELVILIAChangedSettingsView : Com.Evletro.Companion.Views.ChangedSettingsView
    {
        protected override Label InitSettingsLabel()
        {
            return new Label
            {
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }
    }
}
