using System;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// This GridView shows one entry of the sidebar menu.
    /// </summary>
    public class MasterPageItemView : Grid
    {
        /// <summary>
        /// The template type of MasterPageItemView.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(MasterPageItemView);

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <returns>A new instance of MasterPageItemView</returns>
        public static MasterPageItemView CreateInstance()
        {
            // Builds whatever type TEMPLATE_TYPE holds, so assigning a subclass type changes every
            // item made here. That type must derive from MasterPageItemView and have a public
            // parameterless constructor, or the call or the cast throws. The new instance has no
            // children until Init is called.
            return (MasterPageItemView) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// Gets or sets the name of the icon.
        /// </summary>
        /// <value>
        /// The name of the icon.
        /// </value>
        public string IconName { get; set; }

        /// <summary>
        /// Gets or sets the subtitle.
        /// </summary>
        /// <value>
        /// The subtitle.
        /// </value>
        public string Subtitle { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the sidebar menu entry.
        /// </summary>
        /// <value>
        /// The sidebar menu entry.
        /// </value>
        public AppConfig.SidebarMenuEntry Entry { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MasterPageItemView"/> class.
        /// </summary>
        public MasterPageItemView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MasterPageItemView"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="subtitle">The subtitle.</param>
        /// <param name="iconName">Name of the icon.</param>
        /// <param name="entry">The sidebar menu entry.</param>
        public MasterPageItemView(string title, string subtitle, string iconName, AppConfig.SidebarMenuEntry entry)
        {
            Init(title, subtitle, iconName, entry);
        }

        /// <summary>
        /// Inits with title, subtitle, icon and entry.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="subtitle">The subtitle.</param>
        /// <param name="iconName">Name of the icon.</param>
        /// <param name="entry">The sidebar menu entry.</param>
        public void Init(string title, string subtitle, string iconName, AppConfig.SidebarMenuEntry entry)
        {
            this.Title = title;
            this.Subtitle = subtitle;
            this.IconName = iconName;
            this.Entry = entry;

            // The properties are set first because Init() reads them to build the children.
            Init();
        }

        /// <summary>
        /// Creates a VersionNumber label, with the version number of the currently running app.
        /// </summary>
        /// <returns>The Label with a TextColor="SidebarMenuPrimaryTextColor".</returns>
        public virtual Label VersionNumber()
        {
            IDeviceAndAppInfo deviceInfo = DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.NewInstance);
            var versionName = deviceInfo.VersionName;
            var versionCode = deviceInfo.VersionCode;

            Label version = new Label();
            version.HorizontalOptions = LayoutOptions.Start;
            version.HorizontalTextAlignment = TextAlignment.Start;
            // For example, VersionName "1.4.0" and VersionCode 27 give "1.4.0 (27)".
            version.Text = versionName + " (" + versionCode + ")";
            // The key must exist in the application resources and hold a Color, or the lookup or
            // the cast throws.
            version.TextColor = (Color)Application.Current.Resources["SidebarMenuPrimaryTextColor"];
            version.Margin = EvletroThickness.Thickness(16, 16, 16, 16);

            return version;
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        protected virtual void Init()
        {
            // The accessible name is Title alone, or Title, a space and Subtitle, e.g. "Settings
            // Advanced". Entry must not be null, since Entry.Key builds every automation id.
            string autoNumKeyAddress = Title;
            if (!string.IsNullOrEmpty(Subtitle))
            {
                autoNumKeyAddress = autoNumKeyAddress + " " + Subtitle;
            }
            this.SetAutomationProperties("MasterPage.Menu.Button" + Entry.Key, autoNumKeyAddress);

            BackgroundColor = Color.Transparent;
            // Items with a subtitle get 10 units of top and bottom padding, and those without get
            // 4.
            if (string.IsNullOrEmpty(Subtitle))
            {
                Padding = new Thickness(0, 4, 0, 4);
            }
            else
            {
                Padding = new Thickness(0, 10, 0, 10);
            }
            Margin = EvletroThickness.Thickness(5, 0, 5, 0);

            // Column 0 sizes to the icon, and column 1 takes the remaining width for the text. Row
            // 1 holds the subtitle when there is one.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Image iconImage = new Image()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(5, 5, 8, 5),
                HeightRequest = (double)Application.Current.Resources["SidebarMenuIconSizeHeightRequest"],
                WidthRequest = (double)Application.Current.Resources["SidebarMenuIconSizeWidthRequest"],
                Source = ImageHelper.GetImageSource(IconName, false)
            };
            Image icon = iconImage;
            icon.SetAutomationProperties("MasterPage.Menu.Image." + Entry.Key);
            // The icon spans both rows so it stays beside both the title and the subtitle.
            icon.SetValue(Grid.RowSpanProperty, 2);


            Children.Add(icon);

            // The title truncates at the end to stay on one line, while the subtitle below it
            // wraps.
            Label titleLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                Text = Title,
                TextColor = (Color)Application.Current.Resources["SidebarMenuPrimaryTextColor"],
                LineBreakMode = LineBreakMode.TailTruncation,
                FlowDirection = AppConfig.Instance.Layout_RTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
            };
            Label title = titleLabel;
            title.SetAutomationProperties("MasterPage.Menu.Label.Title." + Entry.Key);
            // Grid.Children.Add takes the column before the row, so this is column 1, row 0.
            Children.Add(title, 1, 0);

            // Null and empty subtitles are treated alike, matching the padding and automation
            // checks above.
            if (Subtitle != null && Subtitle.Length > 0)
            {
                Label subtitleLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = Subtitle,
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                    TextColor = (Color)Application.Current.Resources["SidebarMenuSecondaryTextColor"],
                    LineBreakMode = LineBreakMode.WordWrap,
                    FlowDirection = AppConfig.Instance.Layout_RTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
                };
                Label subtitle = subtitleLabel;
                subtitle.SetAutomationProperties("MasterPage.Menu.Label.Subtitle." + Entry.Key);
                Children.Add(subtitle, 1, 1);
            }
            else
            {
                // Without a subtitle the title spans both rows and is centred vertically, level
                // with the icon.
                titleLabel.SetValue(Grid.RowSpanProperty, 2);
                titleLabel.VerticalOptions = LayoutOptions.Center;
            }
        }
    }
}
