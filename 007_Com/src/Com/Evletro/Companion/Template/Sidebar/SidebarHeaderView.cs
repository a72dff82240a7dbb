/*
 * Builds the sidebar header as a one-row grid with the app icon in an auto-sized first column.
 * When the companion config turns on the menu title, it adds a localized title label in the
 * star-sized second column. A static factory builds the header from a replaceable type. The
 * constructor runs three virtual steps in order (layout, content, then a platform hook) so
 * subclasses can change any of them.
 */
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using System;
using Xamarin.Forms;
using AutomationProperties = Xamarin.Forms.AutomationProperties;

namespace Com.Evletro.Companion.Template.Sidebar
{
    public class SidebarHeaderView : Grid
    {
        /// <summary>
        /// Assigning a subclass type makes CreateInstance build that subclass. The type needs a
        /// public parameterless constructor and must derive from SidebarHeaderView, or the factory
        /// throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SidebarHeaderView);

        public static SidebarHeaderView CreateInstance()
        {
            return (SidebarHeaderView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public static readonly BindableProperty LabelTextColorProperty = BindableProperty.Create("LabelTextColor", typeof(Color), typeof(SidebarHeaderView), Color.Black);

        public Color LabelTextColor { get => (Color)GetValue(LabelTextColorProperty); set => SetValue(LabelTextColorProperty, value); }

        /// <summary>
        /// The virtual steps run from here, so overrides execute before a subclass's own
        /// constructor body and cannot rely on fields that body sets.
        /// </summary>
        public SidebarHeaderView()
        {
            InitLayout();
            InitContent();
            ConfigureForPlattforms();
        }

        protected virtual void InitLayout()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // The resource indexer throws when the key is missing, and a value that is not a Style
            // yields null.
            Style = Application.Current.Resources["SidebarHeaderStyle"] as Style;
        }

        protected virtual void InitContent()
        {
            Image img = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 50,
                Source = ImageHelper.GetImageSource("sidebar_appicon"),
                Margin = EvletroThickness.Thickness(8, 20, 0, 4)
            };

            AccessibilityExtension.SetAutomationProperties(img, "MasterPage.SidebarHeader.Image.AppIcon");

            Children.Add(img, 0, 0);
			
            if(CompanionAppConfig.Instance.Sidebar_ShowMenuTitle)
        	{
                // LabelTextColor is copied once at construction, so later changes to it do not
                // reach the label.
                Label textLabel = new Label
                {
                    TextColor = LabelTextColor,
                    Style = Application.Current.Resources["LabelTitleStyle"] as Style,
                    Text = I18n.Get("SidebarMenu"),
                    Margin = EvletroThickness.Thickness(12, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };

                textLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                AccessibilityExtension.SetAutomationProperties(textLabel, "MasterPage.SidebarHeader.Label.MenuLabel");

                Children.Add(textLabel, 1, 0);
            }
        }

        /// <summary>
        /// Runs last, so an override already sees the icon and any label among Children.
        /// </summary>
        protected virtual void ConfigureForPlattforms()
        {

        }


    }
}
