/*
 * Three stacked labels for credit information. The available count is always shown. The required
 * count appears once it has been set. An error line is visible only while a non-empty message is
 * set, and setting the available count hides it again.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views
{
    /// <summary>
    /// Shows how many credits the user has and how many the product needs, or an error.
    /// </summary>
    public class EvletroTicketingCreditProductInfoView : ContentView
    {
        private readonly Label _availableLabel = new Label();
        private readonly Label _requiredLabel = new Label { IsVisible = false };
        private readonly Label _errorLabel = new Label { IsVisible = false, TextColor = Color.Red };

        public EvletroTicketingCreditProductInfoView()
        {
            Content = new StackLayout { Spacing = 2, Children = { _availableLabel, _requiredLabel, _errorLabel } };
        }

        public void SetAvailableCreditValue(int value)
        {
            // "{$}" in the translated text is replaced by the number, e.g. 5 fills it with "5".
            _availableLabel.Text = I18n.I18n.Get("EvletroTicketing_AvailableCredits").Replace("{$}", value.ToString());
            _errorLabel.IsVisible = false;
        }

        public void SetRequiredCreditValue(int value)
        {
            _requiredLabel.Text = I18n.I18n.Get("EvletroTicketing_RequiredCredits").Replace("{$}", value.ToString());
            // Once shown, this label stays visible; nothing in this view hides it again.
            _requiredLabel.IsVisible = true;
        }

        public void SetErrorMessage(string message)
        {
            _errorLabel.Text = message;
            // Null or "" hides the error line.
            _errorLabel.IsVisible = !string.IsNullOrEmpty(message);
        }
    }
}
