using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Com.Evletro.Common.Page
{
    /// <summary>
    /// Evletro navigation page. The Evletro version of the Xamarin NavigationPage.
    /// 
    /// The navigation page is used by Xamarin.Forms to manage 
    /// a stack of views to show as a push/pop model
    /// </summary>
	public class EvletroNavigationPage : Xamarin.Forms.NavigationPage
	{

		/// <summary>
		/// Remembers the last pop handled, so Popped and PoppedToRoot firing for the same
		/// navigation are processed once.
		/// </summary>
		NavigationEventArgs _lastPopped = null;
		bool _firstAppearance = true;


#region constructor

		/// <summary>
		/// Initializes a new instance of a <see cref="EvletroNavigationPage"/> 
		/// </summary>
		/// <param name="root">The root Page.</param>
		public EvletroNavigationPage(EvletroContentPage root) : base(root)
		{

			// Besides this separator setting, the "Back" title is set only on the root page, so
			// only pages pushed directly on top of it show that label.
			On<Xamarin.Forms.PlatformConfiguration.iOS>().SetHideNavigationBarSeparator(true);
			if (Device.RuntimePlatform == Device.iOS)
			{
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(root, I18n.I18n.Get("Back", null));
			}

			Popped += EvletroNavigationPage_Popped;
			PoppedToRoot += EvletroNavigationPage_Popped;
			Pushed += EvletroNavigationPage_Pushed;
		}



#endregion


		/// <summary>
		/// Initial call when NavigationPage is about to appear. This is only called once through whole lifecycle of NavigationPage
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The root page never gets a Pushed event, so its first OnNavigatedTo is raised here,
			// and only once and only when a main page type is known.
			if (_firstAppearance && NavigationManager.Instance.MainPageType != null)
			{
				var currentPage = this.CurrentPage;
				if (currentPage is EvletroContentPage)
				{
					((EvletroContentPage)currentPage).OnNavigatedTo(NavigationMode.New, NavigationManager.Instance.MainPageType);
				}
			}
			_firstAppearance = false;
		}

		// This is called on nav page where current page was popped from
		void EvletroNavigationPage_Popped(object sender, NavigationEventArgs e)
		{

			// to make sure this will not be multiple called
			if (_lastPopped == null || (e != _lastPopped && _lastPopped.Page != e.Page))
			{
				_lastPopped = e;
				Xamarin.Forms.Page fromPage = e.Page;
				IEnumerable<Xamarin.Forms.Page> poppedPages = e is PoppedToRootEventArgs ? ((PoppedToRootEventArgs)e).PoppedPages : new[] { e.Page };
				foreach (var popped in poppedPages)
				{
					fromPage = popped;
					if (popped is EvletroContentPage)
					{
						EvletroContentPage page = popped as EvletroContentPage;
						page.OnNavigatedFrom(NavigationMode.Back);
					}
				}

				if (this.CurrentPage is EvletroContentPage)
				{
					EvletroContentPage page = this.CurrentPage as EvletroContentPage;
					// The page now on top is told it was reached by going back, and it receives
					// the type of the popped page.
					page.OnNavigatedTo(NavigationMode.Back, fromPage.GetType());
				}
			}
		}

		// this is called on page which is going to navigated to
		void EvletroNavigationPage_Pushed(object sender, NavigationEventArgs e)
		{
			// A push resets pop tracking, so the next pop is handled again.
			_lastPopped = null;
			// On IOS we need to manually call our OnNavigatingFrom since app developer
			//  using the iOS back button would not trigger our Pop methods
			try {
				// NavigationStack[Count - 2] is the page beneath the pushed one. If the stack has
				// fewer than two entries, the exception is swallowed.
				if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2] is EvletroContentPage)
				{
					EvletroContentPage page = this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2] as EvletroContentPage;
					page.OnNavigatedFrom(NavigationMode.New);
				}
			}
			catch (Exception) {
				// ignore
			}

			if (e.Page is EvletroContentPage)
			{
				EvletroContentPage page = e.Page as EvletroContentPage;
				// Here the same index is not guarded, so a push onto a single-entry stack would
				// throw.
				page.OnNavigatedTo(NavigationMode.New, this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2].GetType());
			}
		}

	}
}
