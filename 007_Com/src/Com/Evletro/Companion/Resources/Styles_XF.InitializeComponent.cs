using System.CodeDom.Compiler;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Com.Evletro.Companion.Resources
{
    public partial class Styles_XF : ResourceDictionary
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            Setter Dynamic(BindableProperty property, string key) => new Setter { Property = property, Value = new DynamicResource(key) };
            Setter Fixed(BindableProperty property, object value) => new Setter { Property = property, Value = value };
            Style NewStyle(System.Type targetType, params Setter[] setters)
            {
                var style = new Style(targetType);
                foreach (var setter in setters)
                    style.Setters.Add(setter);
                return style;
            }

            this.Add("PrimaryColor", Color.FromRgb(255, 0, 255));
            this.Add("PrimaryTextColor", Color.FromRgb(255, 255, 255));
            this.Add("SecondaryColor", Color.FromRgb(136, 0, 136));
            this.Add("SecondaryTextColor", Color.FromRgb(255, 255, 255));
            this.Add("ContentTextColor", Color.FromRgb(0, 0, 0));
            this.Add("UrlTextColor", Color.FromRgb(0, 0, 255));
            this.Add("ContentDisabledTextColor", Color.FromRgb(85, 85, 85));
            this.Add("ToolbarElementColor", Color.FromRgb(255, 255, 255));
            this.Add("TransparentColor", Color.FromRgb(255, 255, 255));
            this.Add("DisruptionHeaderTextColor", Color.FromRgb(0, 0, 0));
            this.Add("AccentColor", Color.FromRgb(255, 255, 255));
            this.Add("TripAndDepartureSearchBackgroundColor", Color.FromRgb(255, 255, 255));
            this.Add("SplashScreenBackgorundColor", Color.FromRgb(255, 255, 255));
            this.Add("SelectedElementTextColor", Color.FromRgb(255, 255, 255));
            this.Add("UnselectedElementTextColor", Color.FromRgb(187, 187, 187));
            this.Add("UnderlineColor", Color.FromRgb(255, 255, 255));
            this.Add("OdvOptionViewBackgroundColor", Color.FromRgb(224, 224, 224));
            this.Add("OdvOptionViewSeparatorColor", Color.FromRgb(176, 176, 176));

            this.Add("DateTimePickerPageLabelSelected", NewStyle(typeof(Label),
                Dynamic(Label.TextColorProperty, "ToolbarElementColor"),
                Dynamic(VisualElement.BackgroundColorProperty, "PrimaryColor")));
            this.Add("DateTimePickerPageLabelUnselected", NewStyle(typeof(Label),
                Dynamic(Label.TextColorProperty, "PrimaryColor"),
                Dynamic(VisualElement.BackgroundColorProperty, "TransparentColor")));

            this.Add("ProgressViewTextSize", 20d);
            this.Add("EvletroTicketingEmphasizedBackground", Color.FromRgb(191, 191, 191));
            this.Add("EvletroTicketingUpcountColorRunning", Color.FromRgb(0, 255, 255));
            this.Add("EvletroTicketingUpcountColorFinished", Color.FromRgb(0, 255, 0));
            this.Add("EvletroTicketingUpcountColorExpired", Color.FromRgb(255, 0, 0));
            this.Add("DrawingWidth", 26d);
            this.Add("VehicleLineWidth", 26d);
            this.Add("WalkLineWidth", 1d);
            this.Add("EnterVehicleCircleCenterY", 13d);
            this.Add("ExitVehicleCircleCenterY", 13d);
            this.Add("EnterAndExitVehcileInnerCircleRadius", 8d);
            this.Add("EnterAndExitVehcileCircleRadius", 13d);
            this.Add("FirstAndLastAtOnceExitVehicleCircleCenterY", 18d);
            this.Add("StrokeCircle", 2d);
            this.Add("StartAndEndWalkCircleCenterY", 8d);
            this.Add("WalkCircleRadius", 8d);
            this.Add("PassThroughStopWalkCircleRadius", 5d);
            this.Add("PassThroughStopVehicleCircleRadius", 7d);
            this.Add("PassThroughStopVehicleCircleCenterY", 7d);
            this.Add("DrawingDashedLineInterval1", 60d);
            this.Add("DrawingDashedLineInterval2", 15d);
            this.Add("DrawingMOTDefaultPrimaryColor", Color.FromRgb(178, 201, 0));
            this.Add("DrawingMOTDefaultSecondaryColor", Color.FromRgb(255, 255, 255));
            this.Add("DrawingWalkPrimaryColor", Color.FromRgb(0, 0, 0));
            this.Add("DrawingWalkSecondaryColor", Color.FromRgba(0, 0, 0, 0));

            this.Add("OdvInputViewUnselected", NewStyle(typeof(Com.Evletro.Companion.Views.OdvInputView),
                Fixed(Com.Evletro.Companion.Views.OdvInputView.InputBackgroundColorProperty, Color.FromRgba(255, 255, 255, 38)),
                Fixed(Com.Evletro.Companion.Views.OdvInputView.BorderColorProperty, Color.Transparent),
                Dynamic(Com.Evletro.Companion.Views.OdvInputView.TextColorProperty, "ToolbarElementColor")));
            this.Add("OdvInputViewSelected", NewStyle(typeof(Com.Evletro.Companion.Views.OdvInputView),
                Fixed(Com.Evletro.Companion.Views.OdvInputView.InputBackgroundColorProperty, Color.FromRgba(255, 255, 255, 0)),
                Fixed(Com.Evletro.Companion.Views.OdvInputView.BorderColorProperty, Color.Transparent),
                Dynamic(Com.Evletro.Companion.Views.OdvInputView.TextColorProperty, "ToolbarElementColor")));

            this.Add("CurrentPositionOdvInputIconSizeHeightRequest", 24d);
            this.Add("CurrentPositionOdvInputIconSizeWidthRequest", 24d);
            this.Add("OdvSelectionPullHandlerViewOpenedBackgroundColor", Color.FromRgb(112, 112, 112));
            this.Add("OdvSelectionPullHandlerViewOpenedForegroundColor", Color.FromRgb(255, 255, 255));
            this.Add("OdvSelectionPullHandlerViewSelectedForegroundColor", Color.FromRgb(0, 0, 0));
            this.Add("PersonalAreaBackgroundColor", Color.FromRgb(224, 224, 224));
            this.Add("PersonalAreaHeaderBackgroundColor", Color.FromRgb(176, 176, 176));
            this.Add("PersonalAreaPullHandlerViewForegroundColor", Color.FromRgb(0, 0, 0));
            this.Add("PersonalAreaPrimaryTextColor", Color.FromRgb(0, 0, 0));
            this.Add("PersonalAreaSecondaryTextColor", Color.FromRgb(0, 0, 0));
            this.Add("RealtimeDelayColor", Color.FromRgb(230, 46, 0));
            this.Add("RealtimeEarlyColor", Color.FromRgb(41, 163, 41));
            this.Add("RealtimeOnTimeColor", Color.FromRgb(41, 163, 41));

            this.Add("SidebarHeaderStyle", NewStyle(typeof(Com.Evletro.Companion.Template.Sidebar.SidebarHeaderView),
                Dynamic(VisualElement.BackgroundColorProperty, "PrimaryColor"),
                Dynamic(Com.Evletro.Companion.Template.Sidebar.SidebarHeaderView.LabelTextColorProperty, "ToolbarElementColor")));

            this.Add("SidebarMenuBackgroundColor", Color.FromRgb(255, 255, 255));
            this.Add("SidebarMenuPrimaryTextColor", Color.FromRgb(0, 0, 0));
            this.Add("SidebarMenuSecondaryTextColor", Color.FromRgb(85, 85, 85));
            this.Add("SidebarMenuIconSizeHeightRequest", 24d);
            this.Add("SidebarMenuIconSizeWidthRequest", 24d);
            this.Add("EntryPlaceholderColor", Color.FromRgba(238, 238, 238, 170));
            this.Add("SnackBarBackgroundColor", Color.FromRgb(0, 0, 0));
            this.Add("SnackBarTextColor", Color.FromRgb(255, 255, 255));
            this.Add("SnackBarActionTextColor", Color.FromRgb(255, 255, 255));
            this.Add("MOTDrBackgroundColor", Color.FromRgb(214, 214, 214));
            this.Add("MOTDCloseButtonColor", Color.FromRgb(255, 255, 255));
            this.Add("EvletroGeometryTextColor", Color.FromRgb(255, 255, 255));
            this.Add("SettingsHeaderBackgroundColor", Color.FromRgb(224, 224, 224));
            this.Add("SettingsItemBackgroundColor", Color.FromRgb(255, 255, 255));
            this.Add("SettingsHeaderTitleColor", Color.FromRgb(0, 0, 0));
            this.Add("TripDetailPrimaryTextColor", Color.FromRgb(0, 0, 0));
            this.Add("TripDetailSecondaryTextColor", Color.FromRgb(119, 119, 119));
            this.Add("TripDetailLineNameTextColor", Color.FromRgb(102, 102, 102));
            this.Add("TripDetailBoxViewSeparatorBackgroundColor", Color.FromRgb(136, 136, 136));
            this.Add("TripDetailDayChangeTextColor", Color.FromRgb(255, 0, 0));
            this.Add("TripGraphicCurrentTimeColor", Color.FromRgb(0, 204, 255));
            this.Add("MapButtonFillColor", Color.FromRgba(255, 255, 255, 187));
            this.Add("MapButtonStrokeColor", Color.FromRgb(0, 0, 0));
            this.Add("MapButtonStroke", 1);
            this.Add("FontSizeTitle", 20d);
            this.Add("FontSizeLarge", 18d);
            this.Add("FontSizeMedium", 16d);
            this.Add("FontSizeSmall", 14d);
            this.Add("moveUpAndDownImageSize", 30d);

            this.Add("ListViewStyle", NewStyle(typeof(ListView),
                Fixed(ListView.SeparatorVisibilityProperty, SeparatorVisibility.Default),
                Dynamic(ListView.SeparatorColorProperty, "SeperatorColor"),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));
            this.Add("NetPlanListViewStyle", NewStyle(typeof(ListView),
                Fixed(ListView.SeparatorVisibilityProperty, SeparatorVisibility.Default),
                Dynamic(ListView.SeparatorColorProperty, "NetPlanSeperatorColor")));

            this.Add("SeperatorColor", Color.FromRgb(200, 199, 204));
            this.Add("NetPlanSeperatorColor", Color.FromRgb(200, 199, 204));
            this.Add("DisruptionListViewRowHeight", 60);

            this.Add(NewStyle(typeof(Com.Evletro.Common.Page.EvletroNavigationPage),
                Dynamic(NavigationPage.BarBackgroundColorProperty, "PrimaryColor"),
                Dynamic(NavigationPage.BarTextColorProperty, "ToolbarElementColor")));

            this.Add("LabelTitleStyle", NewStyle(typeof(Label),
                Dynamic(Label.TextColorProperty, "ContentTextColor"),
                Dynamic(Label.FontSizeProperty, "FontSizeTitle"),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));
            this.Add("LabelLargeStyle", NewStyle(typeof(Label),
                Dynamic(Label.TextColorProperty, "ContentTextColor"),
                Dynamic(Label.FontSizeProperty, "FontSizeLarge"),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));
            this.Add("LabelMediumStyle", NewStyle(typeof(Label),
                Dynamic(Label.TextColorProperty, "ContentTextColor"),
                Dynamic(Label.FontSizeProperty, "FontSizeMedium"),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));
            this.Add("LabelSmallStyle", NewStyle(typeof(Label),
                Dynamic(Label.TextColorProperty, "ContentTextColor"),
                Dynamic(Label.FontSizeProperty, "FontSizeSmall"),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));
            this.Add("LabelNavigationInstructionStyle", NewStyle(typeof(Label),
                Dynamic(Label.TextColorProperty, "ContentTextColor"),
                Fixed(Label.FontSizeProperty, 24d),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));
            this.Add("EvletroGeometryLabelXLargeStyle", NewStyle(typeof(Label),
                Dynamic(Label.TextColorProperty, "EvletroGeometryTextColor"),
                Dynamic(Label.FontSizeProperty, "FontSizeTitle"),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));

            this.Add(NewStyle(typeof(Label),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));
            this.Add(NewStyle(typeof(Image),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));
            this.Add(NewStyle(typeof(Switch),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false)));

            this.Add(NewStyle(typeof(Com.Evletro.Common.Views.EvletroEntry),
                Fixed(Com.Evletro.Common.Views.Effects.EntryEffect.IsEnabledProperty, true),
                Fixed(Com.Evletro.Common.Views.Effects.EntryEffect.IsAutoCompleteProperty, false),
                Fixed(Com.Evletro.Common.Views.Effects.EntryEffect.HasClearTextIconProperty, true)));
            this.Add(NewStyle(typeof(Grid),
                Fixed(Grid.ColumnSpacingProperty, 0d),
                Fixed(Grid.RowSpacingProperty, 0d)));
            this.Add(NewStyle(typeof(StackLayout),
                Fixed(StackLayout.SpacingProperty, 0d)));
            this.Add(NewStyle(typeof(ListView),
                Fixed(Com.Evletro.Common.Views.Effects.ListViewEffect.IsEnabledProperty, true),
                Fixed(ListView.SeparatorVisibilityProperty, SeparatorVisibility.Default)));

            var enabledTrigger = new Trigger(typeof(Button));
            enabledTrigger.Property = VisualElement.IsEnabledProperty;
            enabledTrigger.Value = true;
            enabledTrigger.Setters.Add(Fixed(VisualElement.OpacityProperty, 1d));
            var disabledTrigger = new Trigger(typeof(Button));
            disabledTrigger.Property = VisualElement.IsEnabledProperty;
            disabledTrigger.Value = false;
            disabledTrigger.Setters.Add(Fixed(VisualElement.OpacityProperty, 0.5d));
            var buttonStyle = NewStyle(typeof(Button),
                Fixed(AutomationProperties.IsInAccessibleTreeProperty, (bool?)false));
            buttonStyle.Triggers.Add(enabledTrigger);
            buttonStyle.Triggers.Add(disabledTrigger);
            this.Add(buttonStyle);

            this.Add("MCOccupancyLinkColor", Color.FromRgb(0, 0, 255));
            this.Add("CiBo_CheckInColor", Color.FromRgb(151, 191, 13));
            this.Add("CiBo_CheckInTextColor", Color.FromRgb(255, 255, 255));
            this.Add("CiBo_CheckOutColor", Color.FromRgb(201, 12, 15));
            this.Add("CiBo_CheckOutTextColor", Color.FromRgb(255, 255, 255));

            this.Add("CiBoButtonCheckInStyle", NewStyle(typeof(Button),
                Fixed(Button.CornerRadiusProperty, 5),
                Dynamic(VisualElement.BackgroundColorProperty, "CiBo_CheckInColor"),
                Dynamic(Button.TextColorProperty, "CiBo_CheckInTextColor"),
                Fixed(Button.ImageSourceProperty, ImageSource.FromFile("check_in")),
                Fixed(Button.PaddingProperty, new Thickness(6, 0, 6, 0))));
            this.Add("CiBoButtonCheckOutStyle", NewStyle(typeof(Button),
                Fixed(Button.CornerRadiusProperty, 5),
                Dynamic(VisualElement.BackgroundColorProperty, "CiBo_CheckOutColor"),
                Dynamic(Button.TextColorProperty, "CiBo_CheckOutTextColor"),
                Fixed(Button.ImageSourceProperty, ImageSource.FromFile("check_out")),
                Fixed(Button.PaddingProperty, new Thickness(6, 0, 6, 0))));
            this.Add("CiBoOrderSegmentViewButtonCheckInStyle", NewStyle(typeof(Button),
                Fixed(Button.CornerRadiusProperty, 5),
                Fixed(VisualElement.BackgroundColorProperty, Color.White),
                Dynamic(Button.BorderColorProperty, "CiBo_CheckInColor"),
                Fixed(Button.BorderWidthProperty, 1d),
                Dynamic(Button.TextColorProperty, "CiBo_CheckInColor"),
                Fixed(Button.ImageSourceProperty, ImageSource.FromFile("check_in_segmentview")),
                Fixed(Button.PaddingProperty, new Thickness(6, 0, 6, 0))));
            this.Add("CiBoOrderSegmentViewButtonCheckOutStyle", NewStyle(typeof(Button),
                Fixed(Button.CornerRadiusProperty, 5),
                Fixed(VisualElement.BackgroundColorProperty, Color.White),
                Dynamic(Button.BorderColorProperty, "CiBo_CheckOutColor"),
                Fixed(Button.BorderWidthProperty, 1d),
                Dynamic(Button.TextColorProperty, "CiBo_CheckOutColor"),
                Fixed(Button.ImageSourceProperty, ImageSource.FromFile("check_out_segmentview")),
                Fixed(Button.PaddingProperty, new Thickness(6, 0, 6, 0))));
        }
    }
}
