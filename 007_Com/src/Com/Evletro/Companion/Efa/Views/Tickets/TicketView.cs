/*
 * Renders one ticket as a two-column grid: a stretching left column with name, price and optional
 * extra text, and an auto-sized right column with a purchase button. All content comes through
 * bindings to the BindingContext set by callers such as TicketListView, so the view model must
 * expose TicketName, TicketPrice, AdditionalText, IsAdditionalTextLabelVisible,
 * ShowPurchaseButton, PurchaseButtonClickCommand and IsVisible. The constructor calls the virtual
 * InitLayout, so a subclass override runs before that subclass's own constructor body.
 * GetUnitsString is a standalone helper that fills a localized units template.
 */
using System;

using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.ViewModels.Ticketing;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Companion.Efa.Views.Tickets
{
    public class TicketView : Grid
    {
        /// <summary>
        /// Swapping in a subclass type makes CreateInstance build it; that type needs a public
        /// parameterless constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TicketView);

        public static TicketView CreateInstance()
        {
            object[] ctrArgs = { };
            return (TicketView)Activator.CreateInstance(TEMPLATE_TYPE, ctrArgs);
        }

        /// <summary>
        /// Fills the "Ticket_UnitsTemplate" text: a non-null units value replaces "-value-",
        /// otherwise "-units-" is removed; a template such as "-value- -unitName-" with units "3"
        /// and a unit name translating to "zones" gives "3 zones".
        /// </summary>
        public static string GetUnitsString(String units, String unitName)
        {
            String unitsString = I18n.Get("Ticket_UnitsTemplate");

            if (units != null)
            {
                unitsString = unitsString.Replace("-value-", units);
            }

            else
            {
                unitsString = unitsString.Replace("-units-", "");
            }

            // The translation is fetched up front but used only when unitName is non-null;
            // otherwise "-unitName-" is blanked.
            String name = I18n.Get(unitName);

            if (unitName != null)
            {
                unitsString = unitsString.Replace("-unitName-", name);
            }

            else
            {
                unitsString = unitsString.Replace("-unitName-", "");
            }

            return unitsString;
        }
        
        public TicketView()
        {
            this.SetAutomationProperties("TicketPage.View.TicketList.View.TicketView");

            // InitLayout is virtual and runs here, before any subclass constructor body.
            InitLayout();
        }

        protected virtual void InitLayout()
        {
            // The star column takes whatever width the button column leaves, so long names wrap
            // instead of pushing the button off screen.
            ColumnDefinitions.Add(new ColumnDefinition { Width =  new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Children.Add(GetNamePriceView(), 0, 0);
            Children.Add(GetPurchaseView(), 1, 0);
            // Lets the view model hide the whole row through its IsVisible property.
            this.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
        }

        protected virtual View GetNamePriceView()
        {
            StackLayout nameTicketPriceLayout = new StackLayout { Orientation = StackOrientation.Vertical, Margin = EvletroThickness.Thickness(16, 8, 8, 8) };

            Label nameLabel = new Label { Style = (Style)Application.Current.Resources["LabelMediumStyle"], FontAttributes = FontAttributes.Bold};
            nameLabel.SetAutomationProperties("TicketView.Label.TicketName");
                
            Label ticketPrice = new Label { Style = (Style)Application.Current.Resources["LabelSmallStyle"]};
            ticketPrice.SetAutomationProperties("TicketView.Label.TicketPrice");

            Label additionalTextLabel = new Label { Style = (Style)Application.Current.Resources["LabelSmallStyle"], FontAttributes = FontAttributes.Bold};
            additionalTextLabel.SetAutomationProperties("TicketView.Label.AdditionalText");
            nameTicketPriceLayout.Children.Add(nameLabel);
            nameTicketPriceLayout.Children.Add(ticketPrice);


            // The extra label is always created and bound but joins the layout only when this
            // config flag is on; its own visibility is also bound.
            if (AppConfig.Instance.ShowAdditionalText_InTicketView)
            {
                nameTicketPriceLayout.Children.Add(additionalTextLabel);
            }

            SetBindings(nameLabel, ticketPrice, additionalTextLabel);

            // Marks the text column as one accessibility element so screen readers announce it as
            // a unit.
            nameTicketPriceLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            nameTicketPriceLayout.SetAccessibilityNameBinding();

            return nameTicketPriceLayout;
        }

        protected virtual void SetBindings(Label nameLabel, Label ticketPrice, Label additionalTextLabel)
        {
            nameLabel.SetBinding(Label.TextProperty, "TicketName");
            ticketPrice.SetBinding(Label.TextProperty, "TicketPrice");
            additionalTextLabel.SetBinding(Label.TextProperty, "AdditionalText");
            additionalTextLabel.SetBinding(VisualElement.IsVisibleProperty, "IsAdditionalTextLabelVisible");
        }

        protected virtual View GetPurchaseView()
        {
            Button purchaseButton = new Button { HeightRequest = 42, VerticalOptions = LayoutOptions.Center, Image = (FileImageSource) ImageHelper.GetImageSource("shopping_cart"), Margin = EvletroThickness.Thickness(0, 0, 16, 0) };

            purchaseButton.SetBinding(VisualElement.IsVisibleProperty, "ShowPurchaseButton");
            // Tapping runs the view model's command; the button is shown only when
            // ShowPurchaseButton is true.
            purchaseButton.SetBinding(Button.CommandProperty, "PurchaseButtonClickCommand");

            purchaseButton.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // Gives the button a test id and a localized accessibility name, since it shows only a
            // cart image and no text.
            purchaseButton.SetAutomationProperties("TicketView.Button.Purchase", I18n.Get("Accessibility_BuyTicket_Button"));
            return purchaseButton;
        }
    }
}
