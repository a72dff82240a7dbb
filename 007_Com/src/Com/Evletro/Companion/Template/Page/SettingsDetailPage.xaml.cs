/*
 * Shows a caller-supplied view inside a scrolling settings page with a title. On UWP the
 * navigation bar is hidden and the title goes into an in-page label instead of the page Title.
 * Automation identifiers are then set on the root layout and the title label.
 */
using System;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Template.Page
{
	public partial class SettingsDetailPage : EvletroContentPage
	{
		public SettingsDetailPage(Xamarin.Forms.View detailView, String title)
		{
			_analyticsPageName = "SettingsDetailPage";
			InitializeComponent();

			if (Device.RuntimePlatform == Device.UWP)
			{
				NavigationPage.SetHasNavigationBar(this, false);

				TitleLabel.IsVisible = true;
				TitleLabel.Text = title;
			}
			else
			{
				Title = title;
			}
			// The view is placed only after the title handling, so it is the single child of the
			// XAML ScrollView on every platform.
			ScrollView.Content = detailView;

			InitAutomationProperties();
		}

		void InitAutomationProperties()
		{			
			RootLayout.SetAutomationProperties("SettingsDetails.Page", null);
			TitleLabel.SetAutomationProperties("SettingsDetailPage.Label.Title");
		}
	}
}
