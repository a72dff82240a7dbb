/*
 * Shows a padded, bold header label with the localized "TripView_PTHeader" text;
 * TripViewPTHeaderViewCell hosts it in the trip list. The constructor calls the virtual Init,
 * which runs InitLayout and then InitContent, so a subclass can replace either step or the whole
 * sequence. CreateInstance builds whatever type TEMPLATE_TYPE holds.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripViewPTHeaderView : ContentView
    {
        /// <summary>
        /// Setting a subclass type here changes the header for every TripViewPTHeaderViewCell; the
        /// type must derive from this class and have a public parameterless constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripViewPTHeaderView);

        public static TripViewPTHeaderView CreateInstance()
        {
            return (TripViewPTHeaderView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public TripViewPTHeaderView()
        {
            Init();
        }

        protected virtual void Init()
        {
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
            Padding = new Thickness(8, 8, 8, 8);
        }

        /// <summary>
        /// Replaces Content with a single label in the accessibility tree; the text is looked up
        /// once at construction.
        /// </summary>
        protected virtual void InitContent()
        {
            var view = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),

                Text = I18n.Get("TripView_PTHeader"),
            };
            view.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            view.SetAutomationProperties("TripViewPTHeaderView.Label.PTHeader");
            Content = view;
        }
    }
}
