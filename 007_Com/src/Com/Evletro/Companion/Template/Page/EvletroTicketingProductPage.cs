/*
 * Hosts a ticketing product view inside a scroll container and turns the view's events into
 * dialogs and navigation. When the page is newly navigated to, it builds a fresh view and fills it
 * from PredefinedProductData if that is set, otherwise from Product. When the page is shown again
 * in any other mode, it reads one stop or relation key that another page left in
 * GlobalDataManager, removes it, and passes it to the existing view. CreateNewProductView detaches
 * the handlers from any previous view before attaching them to the new one, so only the current
 * view drives the page. _productScroller is assigned only in CreatePageLayout, so that must have
 * run before ShowProduct or the reset handler touches it.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Efa.EvletroTicketing.Views;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using I18n = Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Template.Page
{
    public class EvletroTicketingProductPage : AbstractEvletroTicketingPage
    {
        private ScrollView _productScroller;
        private EvletroTicketingProductView _productView;
        /// <summary>
        /// Stops error dialogs from stacking: it is set before the dialog work is dispatched to the
        /// main thread and cleared only after the whole dialog flow has finished, so errors raised
        /// in between are dropped.
        /// </summary>
        private bool _isErrorDialogOpened;

        /// <summary>
        /// Defaults to List; ShowProduct overwrites it with the predefined data's source, and it is
        /// handed on to the confirmation page when an item is added to the cart.
        /// </summary>
        public PurchasedFromValues? PurchaseSource { get; set; } = PurchasedFromValues.List;

        public EvletroTicketingParentProduct Product { get; set; }

        /// <summary>
        /// When set, this takes precedence over Product, and the parent product is taken from its
        /// ChildProduct.ParentProduct instead.
        /// </summary>
        public EvletroTicketingProductData PredefinedProductData { get; set; }

        public EvletroTicketingProductPage() : base()
        {
            _analyticsPageName = "EvletroTicketingProductPage";
        }

        protected override View CreatePageLayout()
        {
            _productScroller = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            return _productScroller;
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            Title = I18n.I18n.Get("EvletroTicketing_Product_Title");

            // Only a New navigation rebuilds the view; any other mode keeps the current view and
            // only applies a selection made on another page.
            if (NavigationMode.New.Equals(mode))
            {
                ShowProduct();
            }
            else
            {
                // At most one value is consumed per navigation, checked in the order origin,
                // destination, relation key. Each value is removed after it is read so a later
                // return to the page does not apply it again.
                if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN_MENTZTICKETING))
                {
                    var dataOrigin = (Common.Efa.Basic.Odv)GlobalDataManager.Instance.GetGlobalValue(
                                                        StopFinderPageController.USAGETYPE_ORIGIN_MENTZTICKETING);
                    GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN_MENTZTICKETING);
                    _productView.SetOriginStop(dataOrigin);
                }
                else if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION_MENTZTICKETING))
                {
                    var destOrigin = (Common.Efa.Basic.Odv)GlobalDataManager.Instance.GetGlobalValue(
                                                        StopFinderPageController.USAGETYPE_DESTINATION_MENTZTICKETING);
                    GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION_MENTZTICKETING);
                    _productView.SetDestinationStop(destOrigin);
                }
                else if (GlobalDataManager.Instance.HasGlobalValue("RelationId"))
                {
                    var relationKey = (RelationKey)GlobalDataManager.Instance.GetGlobalValue("RelationId");
                    GlobalDataManager.Instance.RemoveGlobalValue("RelationId");
                    _productView.SetRelationKey(relationKey);
                }
            }
        }

        private void ShowProduct()
        {
            // Content is cleared and the scroller made visible before the replacement view is
            // built and attached at the end.
            _productScroller.Content = null;
            _productScroller.IsVisible = true;
            CreateNewProductView();
            if (PredefinedProductData != null)
            {
                // The predefined data also carries the purchase source, so it replaces the List
                // default.
                PurchaseSource = PredefinedProductData.PurchaseSource;
                _productView.SetProduct(PredefinedProductData.ChildProduct.ParentProduct, PredefinedProductData);
            }
            else
            {
                _productView.SetProduct(Product, null);
            }
            _productScroller.Content = _productView;
        }

        private void CreateNewProductView()
        {
            if (_productView != null)
            {
                // Unsubscribing keeps the replaced view from still raising events into this page
                // and avoids running a handler twice after repeated resets.
                _productView.OnAddToCart -= ProductView_OnAddToCart;
                _productView.OnError -= ProductView_OnError;
                _productView.OnOdvSuggestRequired -= ProductView_OnOdvSuggestRequired;
                _productView.OnJourneyRequestRequired -= ProductView_OnJourneyRequestRequired;
                _productView.NewProductRequired -= ProductView_NewProductRequired;
            }

            _productView = EvletroTicketingProductView.CreateInstance();
            _productView.NewProductRequired += ProductView_NewProductRequired;
            _productView.OnAddToCart += ProductView_OnAddToCart;
            _productView.OnError += ProductView_OnError;
            _productView.OnOdvSuggestRequired += ProductView_OnOdvSuggestRequired;
            _productView.OnJourneyRequestRequired += ProductView_OnJourneyRequestRequired;
        }

        /// <summary>
        /// The view raises this event to request a different product, passing the product and
        /// optional preset data. The swap is marshalled to the main thread because it replaces UI
        /// content, and it follows the same clear-rebuild-attach order as ShowProduct.
        /// </summary>
        private void ProductView_NewProductRequired(object sender, Common.Efa.EvletroTicketing.Args.ProductResetEventArgs e)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _productScroller.Content = null;
                _productScroller.IsVisible = true;
                CreateNewProductView();
                _productView.SetProduct(e.NewProduct, e.PresetProductData);
                _productScroller.Content = _productView;
            });
        }

        /// <summary>
        /// Asks whether to switch to the journey planner. On Yes it switches section and trims the
        /// stack. On No it reloads the product if at least one child product can be bought without
        /// the planner, otherwise it pops the page. Example: children with IsOnlyFromJourneyPlanner
        /// true and false give productValid true, so ShowProduct runs. A null Product, as on the
        /// predefined-data path, always pops.
        /// </summary>
        private async void ProductView_OnJourneyRequestRequired(object sender, EventArgs e)
        {
            bool result = await DisplayAlert(I18n.I18n.Get("Information"),
                                             I18n.I18n.Get("EvletroTicketing_Hint_JourneyPlannerRequired"),
                                             I18n.I18n.Get("Yes"),
                                             I18n.I18n.Get("Cancel"));
            if (result)
            {
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
                // Remove all pages
                for (int i = Navigation.NavigationStack.Count - 1; i > 0; i--)
                {
                    // Walking from the top index down to 1 keeps the root page at index 0 and
                    // keeps the remaining indices valid while pages are removed. For example, a
                    // stack of 4 loses indices 3, 2 and 1 in that order.
                    Navigation.RemovePage(Navigation.NavigationStack[i]);
                }
            }
            else
            {
                if (Product != null)
                {
                    bool productValid = false;
                    foreach (var childProduct in Product.ChildProducts)
                    {
                        if (!childProduct.IsOnlyFromJourneyPlanner)
                        {
                            productValid = true;
                            break;
                        }
                    }
                    if (productValid)
                    {
                        ShowProduct();
                        return;
                    }
                }
                // The pop is animated only on iOS.
                await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
            }
        }

        private void ProductView_OnError(object sender, EvletroTicketingError error)
        {
            if (_isErrorDialogOpened)
            {
                return;
            }

            _isErrorDialogOpened = true;
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                // A no-products error offers the journey planner. Yes trims the stack to the root,
                // and No stays on the page with the origin stop set to null.
                if (error.ErrorType == EvletroTicketingError.ErrorTypes.NO_PRODUCTS_FOUND)
                {
                    bool result = await DisplayAlert(I18n.I18n.Get("Information"),
                                                     error.GetMessage(), I18n.I18n.Get("Yes"),
                                                    I18n.I18n.Get("No"));
                    if (result)
                    {
                        NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
                        // Remove all pages
                        for (int i = Navigation.NavigationStack.Count - 1; i > 0; i--)
                        {
                            Navigation.RemovePage(Navigation.NavigationStack[i]);
                        }
                    }
                    else
                    {
                        _productView.SetOriginStop(null);
                    }
                }
                else
                {
                    // Any other error type is shown once and then the page is popped.
                    await DisplayAlert(I18n.I18n.Get("Information"), error.GetMessage(), I18n.I18n.Get("Ok"));
                    await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
                }
                _isErrorDialogOpened = false;
            });
        }

        private void ProductView_OnOdvSuggestRequired(object sender, string usage)
        {
            // Pushes a stop finder for the given usage without awaiting it. The chosen stop is
            // read back in OnNavigatedTo from the StopFinderPageController origin or destination
            // keys.
            Navigation.PushAsync(new StopFinderPage(usage), Device.RuntimePlatform == Device.iOS);
        }

        /// <summary>
        /// Wraps the single cart item in a list stored under "ShoppingCartItems" in a bundle, then
        /// opens the confirmation page with that bundle and this page's PurchaseSource.
        /// </summary>
        private async void ProductView_OnAddToCart(object sender, EvletroTicketingShoppingCartItem cartItem)
        {
            var itemList = new List<EvletroTicketingShoppingCartItem>();
            itemList.Add(cartItem);
            EvletroLogger.d("EvletroTicketingProductPage - Add to cart: " + cartItem.ToString());
            var bundle = new EvletroBundle();
            bundle.PutValue("ShoppingCartItems", itemList);
            var confirmationPage = EvletroTicketingConfirmationPage.CreateInstance();
            confirmationPage.Bundle = bundle;
            confirmationPage.PurchaseSource = PurchaseSource;
            await Navigation.PushAsync(confirmationPage);

        }
    }
}
