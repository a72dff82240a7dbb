/*
 * Search page for line disruptions: each keystroke in the search entry goes to a
 * DisruptionPageController created with this page as its listener, and the controller answers
 * through OnCommandTriggered. Every command is handled on the main thread, where the list is
 * rebound to the controller's current results and the info label shows a prompt, a no-result text
 * or a no-connection text. While the page is visible it listens to the main page's
 * IsPresentedChanged so that opening the side menu takes focus away from the search entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.ViewModels.Disruption;
using Evletro.Companion.Util;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
	/******************************************************
	*
	*  Template Page.
	*  Search Bar, List View with Results.
	*
	******************************************************/
	public class DisruptionSearchPage : EvletroAnchorPage, PageControllerListener
	{
		/// <summary>
		/// Built in the constructor with this page as its listener, so the search results and the
		/// commands come from the same instance.
		/// </summary>
		public DisruptionPageController _disruptionPageController;
		/// <summary>
		/// Stays visible only while the list has nothing to show; its text changes with the reason:
		/// empty query, no match, or no connection.
		/// </summary>
		private Label _infoLabel;
		private EvletroListView _listView;
		private EvletroEntry SearchBar { get; set; }

		public event EventHandler PageDisappearing;

		public DisruptionSearchPage()
		{
			Title = I18n.Get("Title_DisruptionSearchPage");
			_analyticsPageName = "DisruptionSearchPage";
			// The page is handed over as the listener here, so commands can arrive as soon as the
			// controller starts working.
			_disruptionPageController = new DisruptionPageController(this);
		}

		protected override View CreatePageLayout()
		{
			// Single-column grid: row 0 holds the coloured search header and row 1 the label and
			// list stack.
			var anchorLayout = new Grid
			{
				RowSpacing = 0
			};

			anchorLayout.SetAutomationProperties("DisruptionSearch.Page");
			
			_infoLabel = new Label
			{
				IsVisible = true,
				Margin = EvletroThickness.Thickness(20, 20, 20, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				TextColor = Color.Black,
				Text = I18n.Get("Disruption_Searchbar_EnterLine")
			};

			_infoLabel.SetAutomationProperties("DisruptionSearchPage.Label.ResultInformation");

			// RecycleElement reuses row cells while scrolling, so the data template must take all
			// of its content from bindings.
			_listView = new EvletroListView(ListViewCachingStrategy.RecycleElement)
			{
				ItemTemplate = DataTemplateManager.Instance.DisruptionListViewDataTemplate,
				RowHeight = 70,
				IsPullToRefreshEnabled = false,
				IsGroupingEnabled = false
			};
			_listView.SetAutomationProperties("DisruptionSearchPage.ListView.Results");
			_listView.ItemTapped += OnItemTapped;

			var bottomLayout = new StackLayout();
			bottomLayout.Children.Add(_infoLabel);
			bottomLayout.Children.Add(_listView);

			// Only the header row is given Auto height, so the search bar keeps its natural
			// height.
			anchorLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			anchorLayout.Children.Add(GetSearchFilterMenu(), 0, 0);
			anchorLayout.Children.Add(bottomLayout, 0, 1);

			return anchorLayout;
		}

		private View GetSearchFilterMenu()
		{
			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			SearchBar = new EvletroEntry
			{
				Placeholder = I18n.Get("Disruption_Searchbar_Placeholder"),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = EvletroThickness.Thickness(12, 6, 12, 6)
			};

			SearchBar.SetAutomationProperties("DisruptionPage.Entry.Search");

			// On Android the entry text takes the toolbar element colour so it can be read against
			// the PrimaryColor background; on iOS only the height is fixed at 36.
			if (Device.RuntimePlatform == Device.Android)
			{
				SearchBar.TextColor = (Color) Application.Current.Resources["ToolbarElementColor"];
			}

			if (Device.RuntimePlatform == Device.iOS)
			{
				SearchBar.HeightRequest = 36;
			}

			// Every text change, including clearing the box, starts a new search in the
			// controller.
			SearchBar.TextChanged += OnTextChanged;

			grid.Children.Add(SearchBar);

			grid.BackgroundColor = (Color) Application.Current.Resources["PrimaryColor"];

			return grid;
		}

		public void OnCommandTriggered(PageController source, EvletroCommand cmd)
		{
			// Controller callbacks may come from a background thread, and the list and label may
			// only be changed on the main thread.
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATESEARCH))
				{
					var items = _disruptionPageController.GetDisruptionLinesForSearch();
					_listView.ItemsSource = items;

					// A null result leaves the label as it was and only clears the list.
					if (items == null)
					{
						return;
					}

					if (items.Count > 0)
					{
						_infoLabel.IsVisible = false;
					}
					else
					{
						// An empty box means nothing has been searched yet, so the entry prompt
						// returns instead of a no-result text.
						if (SearchBar.Text.Equals(""))
						{
							_infoLabel.Text = I18n.Get("Disruption_Searchbar_EnterLine");
							_infoLabel.IsVisible = true;
						}
						else
						{
							// An empty result while offline is shown as a connection error,
							// because the search could not reach the server.
							if (DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance).HasInternetAccess())
							{
								_infoLabel.Text = I18n.Get("Disruption_Searchbar_NoResult");
							}
							else
							{
								_infoLabel.Text = I18n.Get("Error_NoConnectionToServer_Header");
							}

							_infoLabel.IsVisible = true;
						}
					}
				}
				else if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE))
				{
					// UPDATE and FAVOURITE both rebind the list; only UPDATE also stops the
					// refresh spinner and scrolls back to the first row without animation.
					SetListViewSource();
					_listView.IsRefreshing = false;
					// This cast assumes the controller returns an ObservableCollection of
					// DisruptionLineViewModel; a null result skips the scroll.
					if (_listView.ItemsSource != null && ((ObservableCollection<DisruptionLineViewModel>) _listView.ItemsSource).Count > 0)
					{
						_listView.ScrollTo(((ObservableCollection<DisruptionLineViewModel>)_listView.ItemsSource).ElementAt(0),
							ScrollToPosition.Start, false);
					}
				}
				else if (cmd.CommandAction.Equals(EvletroCommandAction.FAVOURITE))
				{
					SetListViewSource();
				}
			});
		}

		private void SetListViewSource()
		{
			// Unlike the search branch, an empty result here gets the list-level no-result key,
			// and a null result hides the label.
			var items = _disruptionPageController.GetDisruptionLinesForSearch();
			_listView.ItemsSource = items;

			if (items != null && items.Count == 0)
			{
				if (DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance).HasInternetAccess())
				{
					_infoLabel.Text = I18n.Get("Disruption_ListView_NoResult");
				}
				else
				{
					_infoLabel.Text = I18n.Get("Error_NoConnectionToServer_Header");
				}

				_infoLabel.IsVisible = true;
				return;
			}
			_infoLabel.IsVisible = false;
		}
		
		private void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			var selectedItem = e.Item as DisruptionLineViewModel;
			// Lines with no notes and no reports open no detail page; the detail is pushed with
			// animation only on iOS.
			if (selectedItem.NoteCount > 0 || selectedItem.ReportCount > 0)
			{
				Navigation.PushAsync(
					new DisruptionLineDetailPage(selectedItem.Notes, selectedItem.Line, selectedItem.Reports), 
					Device.RuntimePlatform == Device.iOS);
			}
			((ListView)sender).SelectedItem = null;
		}
		
		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			_disruptionPageController?.OnSearchChanged(e.NewTextValue);
		}
		
		private void MainPage_IsPresentedChanged(object sender, EventArgs e)
		{
			// Called when the side menu opens or closes, so the keyboard does not stay up over the
			// menu.
			if (SearchBar != null)
				SearchBar.Unfocus();
		}
		
		protected override void OnAppearing()
		{
			base.OnAppearing();
			var page = (MainPage)Application.Current.MainPage;
			// This subscription is paired with the removal in OnDisappearing; if that removal is
			// skipped, every later appearance adds one more handler.
			page.IsPresentedChanged += MainPage_IsPresentedChanged;
			// The search entry gets focus each time the page appears, so the keyboard opens right
			// away.
			SearchBar.Focus();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Listeners are told before the main-page handler is removed.
			PageDisappearing?.Invoke(this, EventArgs.Empty);
			MainPage page = (MainPage)Application.Current.MainPage;
			page.IsPresentedChanged -= MainPage_IsPresentedChanged;
		}
	}
}
