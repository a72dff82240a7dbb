/*
 * Builds a ticket product configuration form in Xamarin.Forms. SetProduct resets the view and
 * calls GoTo, which walks the product's configurable options one level at a time. As the user
 * picks values, EvletroTicketingProductCrawler narrows the child products, and at the end of the
 * walk GoTo creates a shopping cart item. InitCustomOptions then adds input views for the custom
 * options that item still needs, and their shared value-changed handler updates the cart item and
 * calls TryToAllowPurchase, which enables the add-to-cart button or marks the missing fields. A
 * validFrom date the product is not sold on starts a product list request whose result goes out
 * through NewProductRequired, and an origin stop can start a stop zone request that
 * OnResponseReceived answers. _crawlingLevels and _customOptionViews record which grid children
 * belong to which step, so later steps can be torn down.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Point;
using Com.Evletro.Common.Efa.EvletroTicketing.Args;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Requests;
using Com.Evletro.Common.Efa.EvletroTicketing.Views.ConfigurableOptions;
using Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views
{
    /// <summary>
    /// Acts as its own IHttpListener, so StopZoneRequest responses come back to OnResponseReceived;
    /// the other two listener members do nothing.
    /// </summary>
    public class EvletroTicketingProductView : StackLayout, IHttpListener
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here through Activator, so assigning a
        /// subclass type changes what every later CreateInstance call returns. The type needs a
        /// public parameterless constructor and must derive from this class, or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(EvletroTicketingProductView);

        /// <summary>
        /// Passed to HandleError when CreateCustomOptionView yields no view for a custom option; it
        /// is the only code HandleError reacts to.
        /// </summary>
        protected const int ERROR_NEWCUSTOMOPTION = 1;

        /// <summary>
        /// Supplies user data to some option views and the user's credit balances, and raises
        /// OnTicketingError; each instance creates its own in the constructor.
        /// </summary>
        protected EvletroTicketingManager _ticketingManager;

        /// <summary>
        /// Parent product set by SetProduct. GoTo reads its ConfigurableOptions by level index and
        /// its Descriptors, and InitCustomOptions reads its required and optional custom options,
        /// so it must be set before either runs.
        /// </summary>
        protected EvletroTicketingParentProduct _product;

        protected Label _description;
        protected Label _hintText;
        protected Label _preDefinedInfoHintText;
        protected Label _ticketname;
        protected Label _priceText;
        protected Label _productName;
        protected Label _shortDescription;
        protected Grid _optionsGridLayout;
        protected EvletroButton _addtocartButton;

        /// <summary>
        /// Cart item for the child product reached at the end of GoTo; null while the user is still
        /// choosing configurable options. The custom option handlers write into it, and
        /// TryToAllowPurchase, SetOriginStop and the credit methods read it.
        /// </summary>
        protected EvletroTicketingShoppingCartItem _currentShoppingCartItem;

        /// <summary>
        /// Stop views exist only while the custom option step is shown. GoTo and RefreshBaseView
        /// set them to null, so SetOriginStop and SetDestinationStop just store the stop until
        /// CreateCustomOptionView makes a new view.
        /// </summary>
        protected EvletroTicketingStopCustomOptionView _destinationStopView;
        protected EvletroTicketingStopCustomOptionView _originStopView;
        protected EvletroTicketingRelationIdCustomOptionView _relationIdCustomOptionView;
        protected EvletroTicketingProductInstanceCustomOptionView _originProductInstanceCustomOptionView;

        /// <summary>
        /// Last stops handed in from outside; kept so that a stop view created later can be filled
        /// with them.
        /// </summary>
        protected Odv _destinationStop;
        protected Odv _originStop;

        protected EvletroTicketingCreditProductInfoView _creditProductInfoView;
        /// <summary>
        /// User credit balances keyed by a prefix or exact charge SKU. InitCreditInfoToViewState
        /// fetches them on first need, and this instance reuses them afterwards because nothing in
        /// this class clears the field.
        /// </summary>
        protected Dictionary<string, int> _userCreditInfo;

        /// <summary>
        /// Preset values from SetProduct. Presets select configurable options, fill custom option
        /// views and decide whether those stay editable; InitCustomOptions drops an editable preset
        /// once it has been applied.
        /// </summary>
        protected EvletroTicketingProductData _predefinedProductData;

        /// <summary>
        /// One state per shown configurable option level, in level order, so position i holds level
        /// i. GoTo truncates from a level onward when the user changes an earlier choice.
        /// </summary>
        protected LinkedList<EvletroTicketingProductViewState> _crawlingLevels = new LinkedList<EvletroTicketingProductViewState>();
        /// <summary>
        /// Grid children added for the custom option step (labels, inputs, descriptor views and the
        /// optional title). RemoveAllCustomOptionViews removes them together, separately from the
        /// per-level views held in _crawlingLevels.
        /// </summary>
        protected List<View> _customOptionViews = new List<View>();

        /// <summary>
        /// Custom option names that never get their own input view, except a JP-only preset that
        /// may not be changed; their values come from presets or from the validFrom handler.
        /// </summary>
        private static List<string> _customOptionBlacklistForView = new List<string>
        {
            "validUntil", "jp_originStop", "jp_destinationStop"
        };

        /// <summary>
        /// Factory used instead of the constructor so that TEMPLATE_TYPE can swap in a subclass.
        /// </summary>
        public static EvletroTicketingProductView CreateInstance()
        {
            return (EvletroTicketingProductView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public EvletroTicketingProductView()
        {
            // The error handler is attached before Init, so user credit errors raised at any later
            // point reach the credit info view.
            _ticketingManager = new EvletroTicketingManager();
            _ticketingManager.OnTicketingError += TicketingManager_OnTicketingError;

            Init();
        }

        /// <summary>
        /// Only user credit failures are handled here: a message goes into _creditProductInfoView
        /// on the main thread. The lambda reads the field when it runs, not when the error arrives.
        /// Other process types are ignored.
        /// </summary>
        private void TicketingManager_OnTicketingError(object sender, EvletroTicketingError e)
        {
            if (e.ProcessType == EvletroTicketingError.Process.GetUserCredit)
            {
                MainThreadHelper.InvokeOnMainThread(() => _creditProductInfoView.SetErrorMessage(I18n.I18n.Get("EvletroTicketing_Error_GetUserCredit")));
            }
        }

        /// <summary>
        /// Each public event wraps a private delegate through explicit accessors. The class raises
        /// the private delegates with ?.Invoke, so if there is no subscriber nothing happens.
        /// </summary>
        event EventHandler<EvletroTicketingShoppingCartItem> _onAddToCart;

        /// <summary>
        /// Raised by the add-to-cart button with the result of Copy() on the current cart item.
        /// </summary>
        public event EventHandler<EvletroTicketingShoppingCartItem> OnAddToCart
        {
            add { _onAddToCart += value; }
            remove { _onAddToCart -= value; }
        }

        event EventHandler<EvletroTicketingError> _onError;

        /// <summary>
        /// Carries failures from requests, option views, missing calendar data, unknown custom
        /// options and the stop zone lookup, each as an EvletroTicketingError, with MessageOverride
        /// set in most cases.
        /// </summary>
        public event EventHandler<EvletroTicketingError> OnError
        {
            add { _onError += value; }
            remove { _onError -= value; }
        }

        event EventHandler<string> _onOdvSuggestRequired;

        /// <summary>
        /// The argument is "Origin_EvletroTicketing" or "Destination_EvletroTicketing", sent by the
        /// stop suggestion handler in InitCustomOptions. SetOriginStop and SetDestinationStop are
        /// the entry points that fill those stop views.
        /// </summary>
        public event EventHandler<string> OnOdvSuggestRequired
        {
            add { _onOdvSuggestRequired += value; }
            remove { _onOdvSuggestRequired -= value; }
        }

        event EventHandler _onJourneyRequestRequired;

        /// <summary>
        /// Raised when the reached child product may only be sold through the journey planner and
        /// no suitable preset exists; GoTo stops there without building any custom option views.
        /// </summary>
        public event EventHandler OnJourneyRequestRequired
        {
            add { _onJourneyRequestRequired += value; }
            remove { _onJourneyRequestRequired -= value; }
        }

        event EventHandler<ProductResetEventArgs> _newProductRequired;

        /// <summary>
        /// Raised after the user picks a validFrom date the current child product is not sold on,
        /// once a product list for that date holds a child with the same EfaId. It carries the new
        /// parent and preset data built from the current values.
        /// </summary>
        public event EventHandler<ProductResetEventArgs> NewProductRequired
        {
            add { _newProductRequired += value; }
            remove { _newProductRequired -= value; }
        }

        /// <summary>
        /// Builds the fixed layout once, top to bottom: name, short description, description,
        /// separator, options grid, separator, ticket name and price row, preset hint, add-to-cart
        /// button, red hint text and a bottom spacer. Later only the options grid contents and
        /// label texts change. It is virtual so that subclasses can lay out differently, but the
        /// rest of the class uses the fields it sets.
        /// </summary>
        protected virtual void Init()
        {
            Orientation = StackOrientation.Vertical;

            _productName = new Label
            {
                Margin = EvletroThickness.Thickness(10, 12, 10, 0),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                FontAttributes = FontAttributes.Bold
            };
            // The automation properties receive the label text as it stands at construction,
            // before any product text is assigned.
            _productName.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _productName.SetAutomationProperties("TicketingProductPage.Label.ProductName", _productName.Text);
            Children.Add(_productName);

            _shortDescription = new Label
            {
                Margin = EvletroThickness.Thickness(10, 0, 10, 10),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
            };
            _shortDescription.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _shortDescription.SetAutomationProperties("TicketingProductPage.Label.ShortDescription", _shortDescription.Text);
            Children.Add(_shortDescription);

            _description = new Label
            {
                Margin = EvletroThickness.Thickness(10, 0, 10, 10),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
            };
            _description.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _description.SetAutomationProperties("TicketingProductPage.Label.Description", _description.Text);
            Children.Add(_description);

            // The separator uses EvletroTicketingPrimaryColor when that resource exists and falls
            // back to PrimaryColor otherwise; the second separator below the grid follows the same
            // rule.
            Children.Add(new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = Application.Current.Resources.ContainsKey("EvletroTicketingPrimaryColor") ? (Color)Application.Current.Resources["EvletroTicketingPrimaryColor"] : (Color)Application.Current.Resources["PrimaryColor"],
                Margin = EvletroThickness.Thickness(0, 0, 0, 0),
            });

            // Two columns: Auto for option labels in column 0 and Star for inputs in column 1.
            // Full-width rows span both.
            _optionsGridLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _optionsGridLayout.SetAutomationProperties("TicketingProductPage.View.OptionsLayout");
            // Configurable option views are told when they enter the grid, so GoTo only has to add
            // them.
            _optionsGridLayout.ChildAdded += (sender, e) =>
            {
                if (e.Element is EvletroTicketingConfigurableOptionView)
                {
                    ((EvletroTicketingConfigurableOptionView)e.Element).IsAttached();
                }
            };
            _optionsGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _optionsGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Children.Add(_optionsGridLayout);

            Children.Add(new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = Application.Current.Resources.ContainsKey("EvletroTicketingPrimaryColor") ? (Color)Application.Current.Resources["EvletroTicketingPrimaryColor"] : (Color)Application.Current.Resources["PrimaryColor"],
                Margin = EvletroThickness.Thickness(0, 0, 0, 0),
            });

            // The ticket name gets the Star column so it can wrap, and the price gets the Auto
            // column so it stays on one line at the right.
            var confirmationLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(10, 12, 10, 0)
            };
            confirmationLayout.SetAutomationProperties("TicketingProductPage.View.ConfirmationLayout");
            confirmationLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            confirmationLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            _ticketname = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
            };
            _ticketname.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _ticketname.SetAutomationProperties("TicketingProductPage.View.ConfirmationLayout.Label.Name", _ticketname.Text);
            confirmationLayout.Children.Add(_ticketname);

            _priceText = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
            };
            _priceText.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _priceText.SetAutomationProperties("TicketingProductPage.View.ConfirmationLayout.Label.Price", _priceText.Text);
            _priceText.SetValue(Grid.ColumnProperty, 1);
            confirmationLayout.Children.Add(_priceText);
            Children.Add(confirmationLayout);

            // Made visible by SetProduct only for presets that may not be changed.
            _preDefinedInfoHintText = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(10, 10, 10, 0),
                IsVisible = false,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = I18n.I18n.Get("EvletroTicketing_PredefinedInfoHint")
            };
            _preDefinedInfoHintText.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _preDefinedInfoHintText.SetAutomationProperties("TicketingProductPage.Label.PredefinedDataHint", _preDefinedInfoHintText.Text);
            Children.Add(_preDefinedInfoHintText);

            _addtocartButton = new EvletroButton(I18n.I18n.Get("EvletroTicketing_NextButton"))
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = EvletroThickness.Thickness(0, 20, 10, 0),
                TextColor = Color.Black
            };
            _addtocartButton.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _addtocartButton.SetAutomationProperties("TicketingProductPage.Button.AddToCart", I18n.I18n.Get("EvletroTicketing_NextButton"));
            // The click hands out _currentShoppingCartItem.Copy(). Only TryToAllowPurchase enables
            // the button, and it needs an existing cart item to do so.
            _addtocartButton.Clicked += (sender, e) => _onAddToCart?.Invoke(this, _currentShoppingCartItem.Copy());
            Children.Add(_addtocartButton);

            // Lists which required inputs are missing. RefreshBaseView makes it visible, and
            // TryToAllowPurchase hides it once the cart item is ready.
            _hintText = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = Color.Red,
                Margin = EvletroThickness.Thickness(10),
                IsVisible = false,
                LineBreakMode = LineBreakMode.WordWrap
            };
            _hintText.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _hintText.SetAutomationProperties("TicketingProductPage.Label.Hint", _hintText.Text);
            Children.Add(_hintText);

            // Fixed spacer below the hint text.
            Children.Add(new ContentView { HeightRequest = 50 });
        }

        /// <summary>
        /// Resets everything a previous product left behind: the level states, every options grid
        /// child and row, the custom option and credit views, and the stop view references. It then
        /// rewrites the header texts. The button stays disabled until TryToAllowPurchase allows
        /// purchase.
        /// </summary>
        protected virtual void RefreshBaseView()
        {
            _crawlingLevels.Clear();

            _hintText.IsVisible = true;
            _addtocartButton.IsEnabled = false;

            _optionsGridLayout.Children.Clear();
            _optionsGridLayout.RowDefinitions.Clear();

            RemoveAllCustomOptionViews();
            RemoveCreditInfoView();

            _originStopView = null;
            _destinationStopView = null;

            RefreshBasicTicketInfoText();
        }

        /// <summary>
        /// The header name comes from the preset's parent product when a preset exists, and from
        /// _product otherwise; both descriptions always come from _product.
        /// </summary>
        private void RefreshBasicTicketInfoText()
        {
            string name = null;
            if (_predefinedProductData != null)
            {
                name = _predefinedProductData.ChildProduct.ParentProduct.Name;
            }
            else
            {
                name = _product.Name;
            }
            _productName.Text = name;

            _shortDescription.Text = _product.ShortDescription;

            _description.Text = _product.Description;
        }

        /// <summary>
        /// Removes only the views listed in _customOptionViews, then clears the list; the views of
        /// each level stay in the grid.
        /// </summary>
        protected void RemoveAllCustomOptionViews()
        {
            foreach (View cov in _customOptionViews)
            {
                _optionsGridLayout.Children.Remove(cov);
            }
            _customOptionViews.Clear();
        }

        /// <summary>
        /// Sets the field to null after removal, so the next InitCreditInfoToViewState builds a new
        /// view instead of refilling one that is no longer in the grid.
        /// </summary>
        protected void RemoveCreditInfoView()
        {
            if (_creditProductInfoView != null)
            {
                _optionsGridLayout.Children.Remove(_creditProductInfoView);
                _creditProductInfoView = null;
            }
        }

        /// <summary>
        /// Shows configurable option number level for the candidates in remainingChildProducts, or
        /// finishes the walk when no option is left or no value applies. Choosing a value in the
        /// level's view crawls the candidates down and calls GoTo(level + 1) with the result, so
        /// the levels form a chain. impliedCustomOptions holds values that are already fixed, such
        /// as deviceId or descriptor results, and travels with each call.
        /// </summary>
        protected virtual void GoTo(int level, List<EvletroTicketingChildProduct> remainingChildProducts, Dictionary<EvletroTicketingCustomOption, string> impliedCustomOptions)
        {
            // Anything shown for a finished product is reset first, so changing an earlier choice
            // never leaves an enabled button or an old price on screen.
            _ticketname.IsVisible = false;
            _addtocartButton.IsEnabled = false;
            _priceText.IsVisible = false;
            _currentShoppingCartItem = null;

            // Handles re-entry at a level that already exists. With levels 0, 1 and 2 shown,
            // GoTo(1) removes the views and states of levels 1 and 2, keeps level 0 and then
            // appends a new level 1. With Count equal to level nothing is truncated, but the
            // custom option and credit views are still removed.
            if (_crawlingLevels.Count >= level)
            {
                //Remove all objects that are not presented at this level anymore
                RemoveAllCustomOptionViews();
                RemoveCreditInfoView();

                _originStopView = null;
                _destinationStopView = null;

                // The obsolete states are collected first and removed afterwards, because removing
                // them inside the loop would change Count and shift the ElementAt positions.
                List<EvletroTicketingProductViewState> obsoleteLevels = new List<EvletroTicketingProductViewState>();
                for (int i = level; i < _crawlingLevels.Count; i++)
                {
                    foreach (View rView in _crawlingLevels.ElementAt(i).relatedViews)
                    {
                        _optionsGridLayout.Children.Remove(rView);
                    }

                    obsoleteLevels.Add(_crawlingLevels.ElementAt(i));
                }

                foreach (EvletroTicketingProductViewState vs in obsoleteLevels)
                {
                    _crawlingLevels.Remove(vs);
                }
            }

            // previousState links to the state of the level before. Each branch below appends the
            // new state before making any view for it.
            EvletroTicketingProductViewState viewState = new EvletroTicketingProductViewState();
            if (_crawlingLevels.Count > 0)
            {
                viewState.previousState = _crawlingLevels.Last.Value;
            }
            viewState.remainingChildProducts = remainingChildProducts;
            viewState.level = level;

            EvletroTicketingConfigurableOption currentConfigurableOption = null;

            // An index past the last configurable option means every option has been chosen, and
            // the first remaining child product becomes the cart item.
            if (_product.ConfigurableOptions.Count > level)
            {
                currentConfigurableOption = _product.ConfigurableOptions[level];
            }
            else
            {
                // Product ready for Purchase??
                _crawlingLevels.AddLast(viewState);

                EvletroLogger.d("EvletroTicketingProductView - RemainingChildProducts=" + remainingChildProducts.Count + ", querying custom options");
                // Only the first remaining child is used even if several remain; the list must not
                // be empty at this point.
                _currentShoppingCartItem = new EvletroTicketingShoppingCartItem(remainingChildProducts[0]);

                // Shows the price and name at once for products without a charge SKU; credit
                // products get their text from FillCreditInfoView instead.
                UpdatePriceText();
                
                // A journey-planner-only product passes only with a preset that came from the
                // journey planner or allows changes. Otherwise the hint is hidden,
                // OnJourneyRequestRequired is raised and no custom option views are built, so the
                // button stays disabled.
                if (_currentShoppingCartItem.IsOnlyFromJourneyPlanner)
                {
                    if (_predefinedProductData != null &&
                        (_predefinedProductData.PurchaseSource == PurchasedFromValues.Journeyplanner ||
                        _predefinedProductData.ValueChangeAllowed))
                    {
                        //fine
                    }
                    else
                    {
                        MainThreadHelper.InvokeOnMainThread(() => { _hintText.IsVisible = false; });

                        _onJourneyRequestRequired?.Invoke(this, new EventArgs());

                        return;
                    }
                }

                // Implied values go into the cart item before any view is built, so
                // InitCustomOptions skips them and IsReadyToPurchase already sees them.
                if (impliedCustomOptions != null)
                {
                    foreach (EvletroTicketingCustomOption co in impliedCustomOptions.Keys)
                    {
                        _currentShoppingCartItem.AddCustomOption(co.Name, impliedCustomOptions[co]);
                    }
                }

                // True only when every level up to this one has a state. With 2 configurable
                // options and levels 0, 1 and 2 present, Count - 1 = 2 =
                // ConfigurableOptions.Count, so the credit info is shown.
                if (_product.ConfigurableOptions.Count == _crawlingLevels.Count-1)
                {
                    InitCreditInfoToViewState();
                }

                // Queued on the main thread, so GoTo has already returned by the time the custom
                // option views are built.
                MainThreadHelper.InvokeOnMainThread(() => InitCustomOptions(remainingChildProducts[0], impliedCustomOptions));
                
                return;
            }

            // Collects the values for this level's key among the remaining candidates.
            List<EvletroTicketingConfigurableOption> options = EvletroTicketingProductCrawler.FindConfigurableOptions(viewState.remainingChildProducts, currentConfigurableOption.Key);
            // No candidate has a value for this key, so the level is skipped and the walk finishes
            // as in the branch above, except that the credit info is not set up here.
            if (options.Count == 0)
            {
                _crawlingLevels.AddLast(viewState);
                
                EvletroLogger.d("EvletroTicketingProductView - RemainingChildProducts=" + remainingChildProducts.Count + ", querying custom options");
                _currentShoppingCartItem = new EvletroTicketingShoppingCartItem(remainingChildProducts[0]);

                UpdatePriceText();

                if (_currentShoppingCartItem.IsOnlyFromJourneyPlanner)
                {
                    if (_predefinedProductData != null &&
                        (_predefinedProductData.PurchaseSource == PurchasedFromValues.Journeyplanner ||
                        _predefinedProductData.ValueChangeAllowed))
                    {
                        //fine
                    }
                    else
                    {
                        MainThreadHelper.InvokeOnMainThread(() => { _hintText.IsVisible = false; });

                        _onJourneyRequestRequired?.Invoke(this, new EventArgs());

                        return;
                    }
                }

                if (impliedCustomOptions != null)
                {
                    foreach (EvletroTicketingCustomOption co in impliedCustomOptions.Keys)
                    {
                        _currentShoppingCartItem.AddCustomOption(co.Name, impliedCustomOptions[co]);
                    }
                }

                MainThreadHelper.InvokeOnMainThread(() => InitCustomOptions(remainingChildProducts[0], impliedCustomOptions));
                
                return;
            }

            // Without a descriptor the level gets a plain label-and-picker row; with one, a
            // descriptor view takes over the choice.
            if (_product.Descriptors == null || !_product.Descriptors.ContainsKey(currentConfigurableOption))
            {
                _crawlingLevels.AddLast(viewState);
                
                EvletroTicketingConfigurableOptionView configurableOptionView = new EvletroTicketingConfigurableOptionView(currentConfigurableOption, options);
                // Picking a value crawls this level's candidates with the first picked key and
                // value, then moves to the next level on the main thread with the same implied
                // options.
                configurableOptionView.OnConfigurableOptionsFound += (sender, configurableOptions) => { MainThreadHelper.InvokeOnMainThread(() => GoTo(viewState.level + 1, EvletroTicketingProductCrawler.CrawlConfigurableOptions(viewState.remainingChildProducts, configurableOptions[0].Key, configurableOptions[0].Value, null), impliedCustomOptions)); };

                // A preset preselects the value its child product has for this key and locks the
                // picker unless changes are allowed. Because index 0 is read, the preset child
                // must have a value for the key.
                if (_predefinedProductData != null)
                {
                    configurableOptionView.IsEnabled = _predefinedProductData.ValueChangeAllowed;

                    List<EvletroTicketingConfigurableOption> predefinedOptions = EvletroTicketingProductCrawler.FindConfigurableOptions(new List<EvletroTicketingChildProduct> { _predefinedProductData.ChildProduct }, currentConfigurableOption.Key);
                    configurableOptionView.SetSelectedConfigurableOption(predefinedOptions[0]);
                }

                // Each level adds one Auto row, and the label and picker both use the index of
                // that newest row. Both go into relatedViews so that truncation in GoTo removes
                // them.
                _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                View labelView = configurableOptionView.GetLabelView();
                labelView.VerticalOptions = LayoutOptions.Center;
                labelView.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                viewState.relatedViews.Add(labelView);
                _optionsGridLayout.Children.Add(labelView);

                viewState.relatedViews.Add(configurableOptionView);
                configurableOptionView.VerticalOptions = LayoutOptions.Center;
                configurableOptionView.SetValue(Grid.ColumnProperty, 1);
                configurableOptionView.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                _optionsGridLayout.Children.Add(configurableOptionView);

                // Special Handling for Fake Katalogproduktoption
                if ("fake_katalogproduktoption".Equals(currentConfigurableOption.Key, StringComparison.OrdinalIgnoreCase))
                {
                    // The hidden picker still takes part in the walk; only its row is invisible.
                    configurableOptionView.IsVisible = false;
                    labelView.IsVisible = false;
                }
            }
            else
            {
                // Special Handling for descriptors
                _crawlingLevels.AddLast(viewState);
                // Descriptors are keyed by configurable option, and the key was checked just
                // above.
                IEvletroTicketingDescriptor descriptor = _product.Descriptors[currentConfigurableOption];

                // A title row is added only when a translation exists for this key.
                string key = "EvletroTicketing_DescriptorTitle_" + descriptor.ConcernedConfigurableOption.Key;
                if (I18n.I18n.Has(key))
                {
                    _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    Label labelViewDescriptor = new Label
                    {
                        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                        Margin = EvletroThickness.Thickness(10, 10, 10, 3),
                        Text = I18n.I18n.Get(key)
                    };
                    labelViewDescriptor.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                    labelViewDescriptor.SetValue(Grid.ColumnSpanProperty, 2);
                    viewState.relatedViews.Add(labelViewDescriptor);
                    _optionsGridLayout.Children.Add(labelViewDescriptor);

                    labelViewDescriptor.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    labelViewDescriptor.SetAutomationProperties("TicketingProductPage.View.ConfirmationLayout.Label.Title" + descriptor.ConcernedConfigurableOption.Key, labelViewDescriptor.Text);
                }

                // Only these two descriptor kinds get a view. Any other
                // IEvletroTicketingDescriptor gets none, so nothing can move the walk past this
                // level.
                if (descriptor is EvletroTicketingDescriptor)
                {
                    EvletroTicketingDescriptorView descriptorView = new EvletroTicketingDescriptorView((EvletroTicketingDescriptor)descriptor, options, _predefinedProductData);
                    // The descriptor reports a configurable option value plus the custom options
                    // it derived. The incoming implied options are added to those, and the merged
                    // set replaces impliedCustomOptions for the next level; Dictionary.Add throws
                    // if a key is already present. Unlike the picker branch, GoTo is called
                    // directly rather than through MainThreadHelper.
                    descriptorView.OnConfigurableOptionFound += (object sender, EvletroTicketingDescriptorView.EvletroTicketingDescriptorEventArgs e) =>
                    {
                        //preceding custom options could have been set programmatically
                        foreach (KeyValuePair<EvletroTicketingCustomOption, string> custOpt in impliedCustomOptions)
                        {
                            e.DescriptorCustomOptions.Add(custOpt.Key, custOpt.Value);
                        }

                        GoTo(viewState.level + 1, EvletroTicketingProductCrawler.CrawlConfigurableOptions(viewState.remainingChildProducts, e.ConfigurableOption.Key, e.ConfigurableOption.Value, null), e.DescriptorCustomOptions);
                    };
                    viewState.relatedViews.Add(descriptorView);

                    _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    descriptorView.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                    descriptorView.SetValue(Grid.ColumnSpanProperty, 2);
                    _optionsGridLayout.Children.Add(descriptorView);

                    // Init runs only after the view has been added to the grid.
                    descriptorView.Init();

                }
                else if (descriptor is EvletroTicketingTariffZonesDescriptor)
                {
                    // Same flow as above for tariff zone descriptors, with their own view and
                    // event args type.
                    EvletroTicketingTariffZoneDescriptorView descriptorView = new EvletroTicketingTariffZoneDescriptorView((EvletroTicketingTariffZonesDescriptor)descriptor, options, _predefinedProductData);

                    descriptorView.OnConfigurableOptionFound += (object sender, EvletroTicketingTariffZoneDescriptorView.EvletroTicketingDescriptorEventArgs e) =>
                    {
                        //preceding custom options could have been set programmatically
                        foreach (KeyValuePair<EvletroTicketingCustomOption, string> custOpt in impliedCustomOptions)
                        {
                            e.DescriptorCustomOptions.Add(custOpt.Key, custOpt.Value);
                        }

                        GoTo(viewState.level + 1, EvletroTicketingProductCrawler.CrawlConfigurableOptions(viewState.remainingChildProducts, e.ConfigurableOption.Key, e.ConfigurableOption.Value, null), e.DescriptorCustomOptions);
                    };
                    viewState.relatedViews.Add(descriptorView);

                    _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    descriptorView.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                    descriptorView.SetValue(Grid.ColumnSpanProperty, 2);
                    _optionsGridLayout.Children.Add(descriptorView);

                    descriptorView.Init();
                }
            }
        }

        /// <summary>
        /// Builds the custom option step for the reached child product, virtualProduct. It works
        /// out which required and optional options need input, adds descriptor views and option
        /// views to the grid, fills hidden options with defaults and then checks purchase
        /// readiness. All option views share one valueChangedHandler that keeps
        /// _currentShoppingCartItem in sync. It runs only after GoTo has created
        /// _currentShoppingCartItem.
        /// </summary>
        protected virtual void InitCustomOptions(EvletroTicketingChildProduct virtualProduct, Dictionary<EvletroTicketingCustomOption, string> impliedCustomOptions)
        {
            // Collects every option handled in this step. The validFrom branch of the handler
            // reads it later, when it already holds both required and optional options.
            List<EvletroTicketingCustomOption> customOptionList = new List<EvletroTicketingCustomOption>();

            EventHandler<AbstractEvletroTicketingCustomOptionView.EvletroTicketingCustomOptionViewArgs> valueChangedHandler =
                (object sender, AbstractEvletroTicketingCustomOptionView.EvletroTicketingCustomOptionViewArgs e) =>
                {
                    // An empty value removes the option from the cart item, and neither the
                    // validFrom logic nor HandleCustomOptionValueChanged runs; purchase readiness
                    // is still rechecked.
                    if (String.Empty.Equals(e.Value))
                    {
                        _currentShoppingCartItem.RemoveCustomOption((e.CustomOptionName));
                    }
                    else
                    {
                        _currentShoppingCartItem.AddCustomOption(e.CustomOptionName, e.Value);
                        
                        // A relation key attached to a value is passed to the first cart option
                        // whose name ends with relationId. It goes through that option's view when
                        // one exists and is otherwise written straight into the cart.
                        if (e.Data != null && e.Data is RelationKey)
                        {
                            RelationKey relKey = e.Data;
                            foreach (string key in _currentShoppingCartItem.CustomOptions.Keys)
                            {
                                if (key.EndsWith("relationId"))
                                {
                                    if (_relationIdCustomOptionView != null)
                                    {
                                        MainThreadHelper.InvokeOnMainThread(() => { _relationIdCustomOptionView.SetPredefinedValue(new List<RelationKey> { relKey }); });
                                    }
                                    else
                                    {
                                        _currentShoppingCartItem.AddCustomOption(key, relKey.ToString());
                                    }
                                    break;
                                }
                            }
                        }

                        // A validFrom value also sets validUntil, but only if validUntil is among
                        // this step's options.
                        if (e.CustomOptionName.Equals("validFrom", StringComparison.OrdinalIgnoreCase))
                        {
                            if (customOptionList.FirstOrDefault((co) => co.Name.Equals("validUntil")) != null)
                            {
                                // The literal -1 is checked against availability at the current
                                // time; when the product is available, -1 itself is copied into
                                // validUntil.
                                if ("-1".Equals(e.Value))
                                {
                                    // EvletroTicketingManager.NowTimeStamp() is multiplied by 10000
                                    // to become DateTime ticks, so it must return milliseconds
                                    // counted from DateTime's year-one origin, not Unix
                                    // milliseconds; one millisecond is 10,000 ticks.
                                    DateTime now = new DateTime(EvletroTicketingManager.NowTimeStamp() * 10000L);
                                    // The child product is not sold on that date, so products for
                                    // that date are requested and the handler returns. This skips
                                    // HandleCustomOptionValueChanged and TryToAllowPurchase, and
                                    // Req_OnRequestFinished continues from there.
                                    if (!_currentShoppingCartItem.ChildProduct.IsAvailableOnDate(now))
                                    {
                                        EvletroTicketingListProductsRequest listProductsRequest = new EvletroTicketingListProductsRequest(_currentShoppingCartItem.ChildProduct.ParentProduct.EfaId, now);
                                        listProductsRequest.OnRequestFinished += Req_OnRequestFinished;
                                        listProductsRequest.OnRequestFailed += Req_OnRequestFailed;
                                        listProductsRequest.StartRequest();
                                        return;
                                    }
                                    else
                                    {
                                        _currentShoppingCartItem.AddCustomOption("validUntil", e.Value);
                                    }
                                }
                                else
                                {
                                    // DateTime.Now is only a starting value; a successful parse
                                    // replaces it.
                                    DateTime v = DateTime.Now;
                                    try
                                    {
                                        // The value is parsed in the ticketing format and adjusted
                                        // to UTC. Availability and date type are judged on that
                                        // instant converted to the configured system time zone,
                                        // but the validity minutes are added to the UTC value.
                                        v = DateTime.ParseExact(e.Value, EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null, DateTimeStyles.AdjustToUniversal); // e.Value muss UTC Time sein, da 1:1 in Request aufgelöst sein will. 
                                        if (!_currentShoppingCartItem.ChildProduct.IsAvailableOnDate(TimeZoneInfo.ConvertTimeFromUtc(v, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone).Date))
                                        {
                                            EvletroTicketingListProductsRequest listProductsRequest = new EvletroTicketingListProductsRequest(_currentShoppingCartItem.ChildProduct.ParentProduct.EfaId, TimeZoneInfo.ConvertTimeFromUtc(v, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone).Date);
                                            listProductsRequest.OnRequestFinished += Req_OnRequestFinished;
                                            listProductsRequest.OnRequestFailed += Req_OnRequestFailed;
                                            listProductsRequest.StartRequest();
                                            return;
                                        }
                                        else
                                        {
                                            EvletroTicketingDateTypeHelper.EvletroTicketingDateType dateType = EvletroTicketingDateTypeHelper.Instance.GetDateType(TimeZoneInfo.ConvertTimeFromUtc(v, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone));
                                            
                                            // Weekend minutes replace the normal ones on Saturdays
                                            // and on Sundays or holidays, unless they are 0.
                                            // Example: ValidityMinutes 1440,
                                            // ValidityMinutesWeekend 2880 and a Saturday start
                                            // give validUntil = start + 2880 minutes; a Tuesday
                                            // start gives start + 1440.
                                            int validityMinutes = virtualProduct.ValidityMinutes;
                                            if (virtualProduct.ValidityMinutesWeekend != 0)
                                            {
                                                if (dateType == EvletroTicketingDateTypeHelper.EvletroTicketingDateType.SundayOrHoliday ||
                                                    dateType == EvletroTicketingDateTypeHelper.EvletroTicketingDateType.Saturday )
                                                {
                                                    validityMinutes = virtualProduct.ValidityMinutesWeekend;
                                                }
                                            }
                                            v = v.AddMinutes(validityMinutes);
                                        }
                                    }
                                    catch (ArgumentException)
                                    {
                                        // An ArgumentException in this block is reported as
                                        // calendar data not loaded, and the handler ends without
                                        // touching validUntil.
                                        _onError?.Invoke(this, new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown) { MessageOverride = I18n.I18n.Get("EvletroTicketing_Error_CalendarNotLoaded") });
                                        return;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // A view can ask for validUntil to be left alone through
                                    // DoNotSetValidUntil; otherwise validUntil is written in the
                                    // same ticketing format as validFrom.
                                    if (!e.DoNotSetValidUntil)
                                    {
                                        _currentShoppingCartItem.AddCustomOption("validUntil", v.ToString(EvletroTicketingManager.GetTicketingSystemDateTimeFormat()));
                                    }
                                }
                            }
                        }

                        // Subclass hook, reached only for non-empty values that did not start a
                        // product list request.
                        HandleCustomOptionValueChanged(e.CustomOptionName, e.Value);
                    }
                    TryToAllowPurchase();
                };

            // Stop views ask for suggestions through this handler; names other than originStop and
            // destinationStop are ignored.
            EventHandler<string> stopSuggestionHandler = (object sender, string customOptionName) =>
            {
                if (customOptionName.Equals("originStop", StringComparison.OrdinalIgnoreCase))
                {
                    _onOdvSuggestRequired?.Invoke(this, "Origin_EvletroTicketing");
                }
                else if (customOptionName.Equals("destinationStop", StringComparison.OrdinalIgnoreCase))
                {
                    _onOdvSuggestRequired?.Invoke(this, "Destination_EvletroTicketing");
                }
            };

            // cOp collects the required options that still need input, starting with the parent's
            // options minus the implied ones.
            List<EvletroTicketingCustomOption> cOp = new List<EvletroTicketingCustomOption>();
            foreach (EvletroTicketingCustomOption c in _product.RequiredCustomOptions)
            {
                if (!impliedCustomOptions.Keys.Contains(c))
                {
                    cOp.Add(c);
                }
            }

            // A child option with the same name as a parent option replaces it in place, and new
            // ones are appended. Example: parent [A, B] and child [B', C] give [A, B', C]. Implied
            // options are matched by object, replaced ones by name.
            foreach (EvletroTicketingCustomOption c in virtualProduct.RequiredCustomOptions)
            {
                if (!impliedCustomOptions.Keys.Contains(c))
                {
                    int all = -1;
                    for (int i = 0; i < cOp.Count; i++)
                    {
                        if (cOp[i].Name.Equals(c.Name))
                        {
                            cOp.RemoveAt(i);
                            all = i;
                            break;
                        }
                    }
                    if (all != -1)
                    {
                        cOp.Insert(all, c);
                    }
                    else
                    {
                        cOp.Add(c);
                    }
                }
            }

            // include optional context informationen like location etc.
            if (_predefinedProductData != null)
            {
                // With a preset, JP-only optional options that the preset fills are treated as
                // required, so they get a row or a hidden value below.
                foreach (EvletroTicketingCustomOption c in _product.OptionalCustomOptions)
                {
                    if (c.IsJPOnly && _predefinedProductData.CustomOptions.ContainsKey(c) && !cOp.Contains(c))
                    {
                        cOp.Add(c);
                    }
                }

                foreach (EvletroTicketingCustomOption c in virtualProduct.OptionalCustomOptions)
                {
                    if (c.IsJPOnly && _predefinedProductData.CustomOptions.ContainsKey(c) && !cOp.Contains(c))
                    {
                        cOp.Add(c);
                    }
                }
            }

            if (cOp.Count > 0)
            {
                // Check Descriptors
                if (_currentShoppingCartItem.ChildProduct.CustomOptionDescriptors != null)
                {
                    // Each custom option descriptor of the child gets a full-width view. The
                    // options it covers and its own key are taken out of cOp so they get no
                    // separate view. Descriptor views are built only when cOp is not empty.
                    foreach (KeyValuePair<EvletroTicketingCustomOption, EvletroTicketingDescriptor> desc in _currentShoppingCartItem.ChildProduct.CustomOptionDescriptors)
                    {
                        EvletroTicketingCustomOptionDescriptorView descrView = new EvletroTicketingCustomOptionDescriptorView(desc.Value, _predefinedProductData);
                        // Values found by the descriptor are written straight into the cart item;
                        // TryToAllowPurchase is not called here.
                        descrView.OnDescriptorCustomOptionFound += (object sender, EvletroTicketingCustomOptionDescriptorView.EvletroTicketingDescriptorEventArgs e) =>
                        {
                            _currentShoppingCartItem.AddCustomOption(e.CustomOption.Name, e.CustomOptionValue);
                            foreach (var custOp in e.DescribingCustomOptions)
                            {
                                _currentShoppingCartItem.AddCustomOption(custOp.Key.Name, custOp.Value);
                            }
                        };

                        _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        _customOptionViews.Add(descrView);
                        descrView.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                        descrView.SetValue(Grid.ColumnSpanProperty, 2);

                        _optionsGridLayout.Children.Add(descrView);
                        descrView.Init();

                        // Remove concerned custom options
                        foreach (EvletroTicketingCustomOption coDesc in desc.Value.ConcernedCustomOptions)
                        {
                            cOp.Remove(coDesc);
                        }

                        cOp.Remove(desc.Key);
                    }
                }

                // Handle those custom options that are not handled by the Descriptors class

                // Some custom options don't have a GUI (e.g. validFrom)
                foreach (EvletroTicketingCustomOption opco in cOp)
                {
                    // Remove followed by Add keeps one entry per option and moves it to the end.
                    if (customOptionList.Contains(opco))
                    {
                        customOptionList.Remove(opco);
                    }
                    customOptionList.Add(opco);
                    // Each remaining required option is registered in the cart item with a null
                    // value until a view or a default fills it.
                    _currentShoppingCartItem.AddCustomOption(opco.Name, null);
                }

                foreach (EvletroTicketingCustomOption co in customOptionList)
                {
                    // Hidden options get no view. A preset value comes first; otherwise a
                    // single-select with exactly one value takes that value; otherwise the option
                    // stays without a value.
                    if (co.IsHidden)
                    {
                        if (_predefinedProductData != null && _predefinedProductData.CustomOptions.ContainsKey(co))
                        {
                            _currentShoppingCartItem.AddCustomOption(co.Name, _predefinedProductData.CustomOptions[co]);
                        }
                        else if (co.Type == EvletroTicketingCustomOptionType.SingleSelect && co.Values.Count == 1)
                        {
                            _currentShoppingCartItem.AddCustomOption(co.Name, co.Values[0]);
                        }
                    }
                    else
                    {
                        // A blacklisted name gets a view only when a preset holds it, changes are
                        // not allowed and the option is JP-only, so the fixed value is shown.
                        // Every other name gets a view.
                        bool addCustomOptionView = false;
                        //ValidFrom custom option is not part of the blacklist. Shows up if there is no descriptor.
                        if (!_customOptionBlacklistForView.Contains(co.Name))
                        {
                            addCustomOptionView = true;
                        }
                        // Shown as part of Origin in Stop Descriptions
                        else if (_predefinedProductData != null && _predefinedProductData.CustomOptions.ContainsKey(co) && !_predefinedProductData.ValueChangeAllowed && co.IsJPOnly)
                        {
                            addCustomOptionView = true;
                        }

                        if (addCustomOptionView)
                        {
                            // An option with no matching view type ends the whole step:
                            // HandleError removes every custom option view built so far and raises
                            // OnError, and TryToAllowPurchase is not reached.
                            AbstractEvletroTicketingCustomOptionView cov = CreateCustomOptionView(co, valueChangedHandler);
                            if (cov == null)
                            {
                                EvletroLogger.i("Unknown custom option: " + co.Name);
                                HandleError(ERROR_NEWCUSTOMOPTION);
                                return;
                            }
                            cov.OnOdvSuggestRequired += stopSuggestionHandler;

                            _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                            // With a label, the input takes column 1 of the new row; without one,
                            // it spans both columns.
                            View covLabelView = cov.GetLabelView();
                            if (covLabelView != null)
                            {
                                covLabelView.VerticalOptions = LayoutOptions.Center;
                                _customOptionViews.Add(covLabelView);
                                covLabelView.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                                _optionsGridLayout.Children.Add(covLabelView);
                            }
                            else
                            {
                                cov.SetValue(Grid.ColumnSpanProperty, 2);
                            }
                            _customOptionViews.Add(cov);

                            cov.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                            cov.SetValue(Grid.ColumnProperty, covLabelView != null ? 1 : 0);
                            _optionsGridLayout.Children.Add(cov);
                        }
                    }
                }
            }

            // Handle optional custom options as well
            List<EvletroTicketingCustomOption> optionalCOPrest = new List<EvletroTicketingCustomOption>();
            // Optional options follow the same hidden-default rules. Visible ones are collected,
            // parent first and then child, one entry each. Unlike required options, they are not
            // added to the cart item with a null value.
            foreach (EvletroTicketingCustomOption opco in _product.OptionalCustomOptions)
            {
                if (opco.IsHidden)
                {
                    if (_predefinedProductData != null && _predefinedProductData.CustomOptions.ContainsKey(opco))
                    {
                        _currentShoppingCartItem.AddCustomOption(opco.Name, _predefinedProductData.CustomOptions[opco]);
                    }
                    else if (opco.Type == EvletroTicketingCustomOptionType.SingleSelect && opco.Values.Count == 1)
                    {
                        _currentShoppingCartItem.AddCustomOption(opco.Name, opco.Values[0]);
                    }
                }
                else
                {
                    if (optionalCOPrest.Contains(opco))
                    {
                        optionalCOPrest.Remove(opco);
                    }
                    optionalCOPrest.Add(opco);
                }
            }

            foreach (EvletroTicketingCustomOption opco in virtualProduct.OptionalCustomOptions)
            {
                if (opco.IsHidden)
                {
                    if (_predefinedProductData != null && _predefinedProductData.CustomOptions.ContainsKey(opco))
                    {
                        _currentShoppingCartItem.AddCustomOption(opco.Name, _predefinedProductData.CustomOptions[opco]);
                    }
                    else if (opco.Type == EvletroTicketingCustomOptionType.SingleSelect && opco.Values.Count == 1)
                    {
                        _currentShoppingCartItem.AddCustomOption(opco.Name, opco.Values[0]);
                    }
                }
                else
                {
                    if (optionalCOPrest.Contains(opco))
                    {
                        optionalCOPrest.Remove(opco);
                    }
                    optionalCOPrest.Add(opco);
                }
            }

            //Optional Customoptions
            if (optionalCOPrest.Count > 0)
            {
                // A full-width title row with a thin gray line and the Optional label separates
                // the optional inputs. It goes into _customOptionViews so it is removed along with
                // them.
                _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                StackLayout opionalTitleLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical
                };
                opionalTitleLayout.SetValue(Grid.ColumnSpanProperty, 2);
                opionalTitleLayout.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                BoxView boxView = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1d,
                    BackgroundColor = Color.Gray,
                    Margin = EvletroThickness.Thickness(0,5,0,5)
                };
                opionalTitleLayout.Children.Add(boxView);
                StackLayout titleStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                Label labelLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = EvletroThickness.Thickness(10, 5, 5, 5),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                    Text = I18n.I18n.Get("EvletroTicketing_Optional")
                };
                labelLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                labelLabel.SetAutomationProperties("TicketingProductPage.View.ConfirmationLayout.Label.Optional", labelLabel.Text);
                titleStackLayout.Children.Add(labelLabel);
                opionalTitleLayout.Children.Add(titleStackLayout);
                _customOptionViews.Add(opionalTitleLayout);
                _optionsGridLayout.Children.Add(opionalTitleLayout);
            }
            // Implied options get no optional row. The others go into customOptionList even when
            // blacklisted, so validFrom can still set an optional validUntil, but blacklisted ones
            // get no view.
            foreach (EvletroTicketingCustomOption co in optionalCOPrest)
            {
                if (impliedCustomOptions.Keys.Contains(co))
                {
                    continue;
                }

                if (customOptionList.Contains(co))
                {
                    customOptionList.Remove(co);
                }
                customOptionList.Add(co);

                if (_customOptionBlacklistForView.Contains(co.Name)) { continue; }

                // Same failure rule as for required options: no view means the step is removed and
                // an error is raised.
                AbstractEvletroTicketingCustomOptionView cov = CreateCustomOptionView(co, valueChangedHandler);
                if (cov == null)
                {
                    EvletroLogger.i("Unknown custom option: " + co.Name);
                    HandleError(ERROR_NEWCUSTOMOPTION);
                    return;
                }
                cov.OnOdvSuggestRequired += stopSuggestionHandler;

                _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                if (cov.GetLabelView() != null)
                {
                    cov.GetLabelView().VerticalOptions = LayoutOptions.Center;
                    cov.GetLabelView().SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                    _customOptionViews.Add(cov.GetLabelView());
                    _optionsGridLayout.Children.Add(cov.GetLabelView());

                }
                _customOptionViews.Add(cov);

                if (cov.GetLabelView() != null)
                {
                    cov.SetValue(Grid.ColumnProperty, 1);
                }
                else
                {
                    cov.SetValue(Grid.ColumnSpanProperty, 2);
                }
                cov.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                cov.HorizontalOptions = LayoutOptions.FillAndExpand;
                _optionsGridLayout.Children.Add(cov);
            }

            // Readiness is checked once every view of the step exists.
            TryToAllowPurchase();

            //Reset predefined Product Data if product will be changed manually
            if (_predefinedProductData != null)
            {
                // An editable preset is dropped after its values are applied, so later GoTo and
                // CreateCustomOptionView calls work without it; a locked preset stays.
                if (_predefinedProductData.ValueChangeAllowed) { _predefinedProductData = null; }
            }
        }

        /// <summary>
        /// Takes the visible option views whose names GetMissingCustomOptions reports, switches
        /// them to the missing state and resets every other option view to normal. The hint always
        /// starts with the generic message and then lists the labels; two missing fields give
        /// "&lt;message&gt;: &lt;label1&gt;, &lt;label2&gt;".
        /// </summary>
        private void MarkMissingRequiredOptions()
        {
            List<string> missing = _currentShoppingCartItem.GetMissingCustomOptions();
            List<string> missingLabels = new List<string>();

            foreach (View v in _customOptionViews)
            {
                AbstractEvletroTicketingCustomOptionView optionView = v as AbstractEvletroTicketingCustomOptionView;
                if (optionView != null)
                {
                    if (missing.Contains(optionView.CustomOptionName) && optionView.IsVisible)
                    {
                        // The label key follows "EvletroTicketing_<name>_Label", and colons are
                        // stripped so the joined list reads cleanly. Hidden views are never
                        // listed.
                        missingLabels.Add(I18n.I18n.Get("EvletroTicketing_" + optionView.CustomOptionName + "_Label").Replace(":", ""));
                        optionView.SetStateToMissingInformation();
                    }
                    else
                    {
                        optionView.SetStateToNormal();
                    }
                }
            }

            _hintText.Text = I18n.I18n.Get("EvletroTicketing_AdditionalInfoMissing");
            if (missingLabels.Count > 0)
            {
                _hintText.Text += ": " + string.Join(", ", missingLabels);
            }
            _hintText.IsVisible = true;
        }

        /// <summary>
        /// A failed request wired to this handler reports the error that the request builds itself.
        /// </summary>
        private void Req_OnRequestFailed(object sender, EventArgs e)
        {
            // sender must be an AbstractEvletroTicketingRequest for this cast.
            AbstractEvletroTicketingRequest req = (AbstractEvletroTicketingRequest)sender;
            _onError?.Invoke(this, req.CreateEvletroTicketingError());
        }

        /// <summary>
        /// Handles the product list requested for a validFrom date the current child was not sold
        /// on. It looks for a child with the same EfaId in the new list, carries over the current
        /// non-null option values plus any preset values not already set, and raises
        /// NewProductRequired with the result.
        /// </summary>
        private void Req_OnRequestFinished(object sender, EventArgs e)
        {
            EvletroTicketingListProductsRequest req = (EvletroTicketingListProductsRequest)sender;

            // NO Calendar data provided?
            if (req.Products.Count == 0)
            {
                // An empty list means there is nothing to buy on that date.
                _onError?.Invoke(this, new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown) { MessageOverride = I18n.I18n.Get("EvletroTicketing_Error_PurchaseNotPossibleOnDate") });
                return;
            }

            EvletroTicketingParentProduct newProd = null;
            EvletroTicketingChildProduct newVirtProd = null;
            // The break only leaves the inner loop, so when several parents hold the EfaId, the
            // last one found is used.
            foreach (EvletroTicketingParentProduct par in req.Products)
            {
                foreach (EvletroTicketingChildProduct child in par.ChildProducts)
                {
                    if (child.EfaId.Equals(_currentShoppingCartItem.ChildProduct.EfaId))
                    {
                        newProd = par;
                        newVirtProd = child;
                        break;
                    }
                }
            }

            // No child with the current EfaId on that date is reported the same way as an empty
            // list.
            if (newVirtProd != null)
            {
                Dictionary<EvletroTicketingCustomOption, string> customOptions = new Dictionary<EvletroTicketingCustomOption, string>();
                foreach (KeyValuePair<EvletroTicketingCustomOption, string> c in _currentShoppingCartItem.CustomOptionsWithObjectKey)
                {
                    if (c.Value != null)
                    {
                        customOptions.Add(c.Key, c.Value);
                    }
                }

                if (_predefinedProductData != null)
                {
                    foreach (KeyValuePair<EvletroTicketingCustomOption, string> c in _predefinedProductData.CustomOptions)
                    {
                        if (!customOptions.ContainsKey(c.Key))
                        {
                            customOptions.Add(c.Key, c.Value);
                        }
                    }
                }

                // OriginStop keeps the current stop. Without an earlier preset, the new preset
                // allows changes and has no purchase source.
                EvletroTicketingProductData pd = new EvletroTicketingProductData
                {
                    ChildProduct = newVirtProd,
                    CustomOptions = customOptions,
                    OriginStop = _originStop,
                    // Snippet for the userinterface to allow/restrict editing of predefined values
                    ValueChangeAllowed = _predefinedProductData != null ?  _predefinedProductData.ValueChangeAllowed : true,
                    PurchaseSource = _predefinedProductData?.PurchaseSource
                };

                _newProductRequired?.Invoke(this, new ProductResetEventArgs()
                {
                    NewProduct = newProd,
                    PresetProductData = pd
                });
            }
            else
            {
                _onError?.Invoke(this, new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown) { MessageOverride = I18n.I18n.Get("EvletroTicketing_Error_PurchaseNotPossibleOnDate") });
            }
        }

        /// <summary>
        /// Empty hook for subclasses. The value-changed handler calls it after a non-empty value
        /// has been stored in the cart item.
        /// </summary>
        protected virtual void HandleCustomOptionValueChanged(string customOptionName, string value)
        {

        }

        /// <summary>
        /// Only ERROR_NEWCUSTOMOPTION has an effect: the custom option views are removed and a
        /// generic error is raised.
        /// </summary>
        private void HandleError(int errorCode)
        {
            if (errorCode == ERROR_NEWCUSTOMOPTION)
            {
                RemoveAllCustomOptionViews();
                _onError?.Invoke(this, new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown) { MessageOverride = I18n.I18n.Get("EvletroTicketing_Error_NewCustomOption") });
            }
        }

        /// <summary>
        /// Picks the view for a custom option. Three names are matched first regardless of type;
        /// after that the type decides, with stop, relation and product instance names handled
        /// specially. Returns null for unknown freetext names, other types and a DateTime view that
        /// cannot be created. The stop, relation and product instance views are also stored in
        /// fields for SetOriginStop, SetDestinationStop and SetRelationKey.
        /// </summary>
        protected virtual AbstractEvletroTicketingCustomOptionView CreateCustomOptionView(EvletroTicketingCustomOption customOption, EventHandler<AbstractEvletroTicketingCustomOptionView.EvletroTicketingCustomOptionViewArgs> valueChangedHandler)
        {
            AbstractEvletroTicketingCustomOptionView output = null;

            if (customOption.Name.Equals("ticketHolder", StringComparison.OrdinalIgnoreCase))
            {
                output = EvletroTicketingTicketHolderCustomOptionView.CreateInstance(customOption, valueChangedHandler);
            }
            else if (customOption.Name.Equals("licensePlate", StringComparison.OrdinalIgnoreCase))
            {
                output = new EvletroTicketingLicensePlateCustomOptionView(customOption, _ticketingManager.GetUserData(false, false), valueChangedHandler);
            }
            else if (customOption.Name.Equals("assignedTicketId", StringComparison.OrdinalIgnoreCase))
            {
                output = new EvletroTicketingAssignedTicketIdCustomOptionView(customOption, _ticketingManager.GetUserData(false, false), valueChangedHandler);
            }
            else if (customOption.Type == EvletroTicketingCustomOptionType.Freetext)
            {
                if (customOption.Name.Equals("originStop", StringComparison.OrdinalIgnoreCase) ||
                    customOption.Name.Equals("jp_originStop", StringComparison.OrdinalIgnoreCase))
                {
                    _originStopView = new EvletroTicketingStopCustomOptionView(customOption, valueChangedHandler);
                    // Fills the new view with any stop already stored in _originStop; when
                    // configured, this also starts a stop zone request.
                    SetOriginStop(_originStop);
                    output = _originStopView;
                }
                else if (customOption.Name.Equals("destinationStop", StringComparison.OrdinalIgnoreCase) ||
                         customOption.Name.Equals("jp_destinationStop", StringComparison.OrdinalIgnoreCase))
                {
                    _destinationStopView = new EvletroTicketingStopCustomOptionView(customOption, valueChangedHandler);
                    // Fills the new view with any stop already stored in _destinationStop.
                    SetDestinationStop(_destinationStop);
                    output = _destinationStopView;
                }
                else if (customOption.Name.Equals("relationId", StringComparison.OrdinalIgnoreCase))
                {
                    _relationIdCustomOptionView = new EvletroTicketingRelationIdCustomOptionView(customOption, valueChangedHandler);
                    output = _relationIdCustomOptionView;
                }
                else if (customOption.Name.Equals("originProductInstance", StringComparison.OrdinalIgnoreCase))
                {
                    // Needs the current child product, so this works only after GoTo has created
                    // the cart item.
                    _originProductInstanceCustomOptionView = new EvletroTicketingProductInstanceCustomOptionView(
                                                                            _currentShoppingCartItem.ChildProduct,
                                                                            customOption,
                                                                            valueChangedHandler);
                    output = _originProductInstanceCustomOptionView;
                }
            }
            else if (customOption.Type == EvletroTicketingCustomOptionType.SingleSelect)
            {
                if (customOption.Name.Equals("originStop", StringComparison.OrdinalIgnoreCase) ||
                    customOption.Name.Equals("originPlace", StringComparison.OrdinalIgnoreCase))
                {
                    // Origin and destination single-selects use the same stop view type; only the
                    // option passed in differs.
                    output = new EvletroTicketingStopSingleSelectCustomOptionView(customOption, valueChangedHandler);
                }
                else if (customOption.Name.Equals("destinationStop", StringComparison.OrdinalIgnoreCase) ||
                         customOption.Name.Equals("destinationPlace", StringComparison.OrdinalIgnoreCase))
                {
                    output = new EvletroTicketingStopSingleSelectCustomOptionView(customOption, valueChangedHandler);
                }
                else
                {
                    output = new EvletroTicketingSingleSelectCustomOptionView(customOption, valueChangedHandler);
                }
            }
            else if (customOption.Type == EvletroTicketingCustomOptionType.DateTime)
            {
                try
                {
                    // An ArgumentException while creating the view is reported as calendar data
                    // not loaded, and the null return makes the caller treat this as a failed
                    // view.
                    output = EvletroTicketingDateTimeCustomOptionView.CreateInstance(_currentShoppingCartItem.ChildProduct, customOption, valueChangedHandler);
                }
                catch (ArgumentException)
                {
                    _onError?.Invoke(this, new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown) { MessageOverride = I18n.I18n.Get("EvletroTicketing_Error_CalendarNotLoaded") });
                    return null;
                }
            }

            // A preset value is applied with its additional data and editability, and data is
            // loaded only when the preset may be changed. Without a preset, the view fills its
            // defaults and then loads its data.
            if (output != null && _predefinedProductData != null && _predefinedProductData.CustomOptions.ContainsKey(customOption))
            {
                output.OnError += CustomOptionView_OnError;
                output.SetPredefinedValue(_predefinedProductData.CustomOptions[customOption], _predefinedProductData.AdditionalData, _predefinedProductData.ValueChangeAllowed);
                // Snippet for the userinterface to allow/restrict editing of predefined values
                if (_predefinedProductData.ValueChangeAllowed)
                {
                    output.LoadData();
                }
            }
            else if (output != null)
            {
                output.OnError += CustomOptionView_OnError;
                output.InitValues();
                output.LoadData();
            }

            return output;
        }

        /// <summary>
        /// Errors from option views reach OnError as generic errors carrying the view's message.
        /// </summary>
        private void CustomOptionView_OnError(object sender, string message)
        {
            _onError?.Invoke(this, new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown) { MessageOverride = message });
        }

        /// <summary>
        /// Adds or refreshes the credit view when the child, or the parent if the child has no SKU,
        /// has a charge SKU. Credits are fetched only when not yet cached. The view is filled only
        /// when the user has at least one credit entry; otherwise an empty credit view is shown.
        /// </summary>
        protected void InitCreditInfoToViewState()
        {
            string chargeSKU = _currentShoppingCartItem.ChildProduct.CreditProductInfo?.ChargeSKU;
            if (string.IsNullOrEmpty(chargeSKU))
            {
                chargeSKU = _currentShoppingCartItem.ChildProduct.ParentProduct.CreditProductInfo?.ChargeSKU;
            }
            if (chargeSKU != null)
            {
                if (_userCreditInfo == null)
                {
                    _userCreditInfo = _ticketingManager.GetUserCredits();
                }

                if (_creditProductInfoView != null)
                {
                    if (_userCreditInfo.Count > 0)
                    {
                        FillCreditInfoView(_creditProductInfoView);
                    }
                }
                else
                {
                    _creditProductInfoView = new EvletroTicketingCreditProductInfoView();

                    if (_userCreditInfo.Count > 0)
                    {
                        FillCreditInfoView(_creditProductInfoView);
                    }

                    // Placed in column 1 of a new row, beside the label column.
                    _optionsGridLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    _creditProductInfoView.SetValue(Grid.RowProperty, _optionsGridLayout.RowDefinitions.Count - 1);
                    _creditProductInfoView.SetValue(Grid.ColumnProperty, 1);
                    _creditProductInfoView.HorizontalOptions = LayoutOptions.FillAndExpand;
                    _optionsGridLayout.Children.Add(_creditProductInfoView);
                }
            }
        }

        /// <summary>
        /// Works out how many credits the user has for this product and, if that is not enough, how
        /// many credit products to buy and at what price. The result is written into the ticket
        /// name and price labels.
        /// </summary>
        protected void FillCreditInfoView(EvletroTicketingCreditProductInfoView creditProductInfoView)
        {
            string chargeSKU = _currentShoppingCartItem.ChildProduct.CreditProductInfo.ChargeSKU;
            if (string.IsNullOrEmpty(chargeSKU))
            {
                chargeSKU = _currentShoppingCartItem.ChildProduct.ParentProduct.CreditProductInfo.ChargeSKU;
            }

            // For fake catalog products with a preset, the SKU comes from the preset's custom
            // option named id instead; if no such entry exists, the value becomes null.
            if (_currentShoppingCartItem.ChildProduct.IsFakeCatalogProduct || _currentShoppingCartItem.ChildProduct.ParentProduct.IsFakeCatalogProduct)
            {
                if (_predefinedProductData != null)
                {
                    try
                    {
                        chargeSKU = _predefinedProductData.CustomOptions.FirstOrDefault((p) => "id".Equals(p.Key.Name)).Value;
                    }
                    catch (Exception e)
                    {
                        EvletroLogger.e(e);
                    }
                }
            }

            // Fake catalog products match a balance key exactly; other products take the first
            // key, in dictionary order, that the SKU starts with. Example: SKU A10 matches key A.
            // No match leaves 0 credits available.
            int availableCreditValue = 0;
            foreach (string key in _userCreditInfo.Keys)
            {
                if (_currentShoppingCartItem.ChildProduct.IsFakeCatalogProduct || _currentShoppingCartItem.ChildProduct.ParentProduct.IsFakeCatalogProduct)
                {
                    if (!chargeSKU.Equals(key)) { continue; }
                    availableCreditValue = _userCreditInfo[key];
                    break;
                }

                if (chargeSKU.StartsWith(key))
                {
                    availableCreditValue = _userCreditInfo[key];
                    break;
                }
            }
            // At least one credit is required even when NumCredits is 0 or less.
            int requiredCreditValue = Math.Max(1, _currentShoppingCartItem.ChildProduct.NumCredits);
            creditProductInfoView.SetAvailableCreditValue(availableCreditValue);
            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_ShowRequiredCreditValue)
            {
                creditProductInfoView.SetRequiredCreditValue(requiredCreditValue);
            }

            // Credits per purchase fall back to the parent when the child's value is 0, and the
            // price falls back when the child's is 0 or less.
            int numberOfCreditsToAdd = _currentShoppingCartItem.ChildProduct.CreditProductInfo.NumberOfCreditsToAdd;
            if (numberOfCreditsToAdd == 0)
            {
                numberOfCreditsToAdd = _currentShoppingCartItem.ChildProduct.ParentProduct.CreditProductInfo.NumberOfCreditsToAdd;
            }

            float priceValue = _currentShoppingCartItem.ChildProduct.Price;
            if (priceValue <= 0)
            {
                priceValue = _currentShoppingCartItem.ChildProduct.ParentProduct.Price;
            }

            // Example: 3 available and 5 required give -2. With 10 credits per purchase, Ceiling(2
            // / 10) = 1 purchase at priceValue; with 1 credit per purchase, it is 2 purchases at
            // twice the price.
            int diffAbs = availableCreditValue - requiredCreditValue;
            if (diffAbs < 0)
            {

                int requiredTickets = (int)Math.Ceiling((double)Math.Abs(diffAbs) / (double)numberOfCreditsToAdd);
                float price = priceValue * requiredTickets;
                // The price is formatted as currency in the default ticket culture.
                CultureInfo c = new CultureInfo(Efa.Basic.Ticket.DEFAULT_CULTURE);

                _priceText.Text = price.ToString("c", c);
                _priceText.IsVisible = true;

                // The templates use the placeholders $quantity$, $ticketname$ and $amountCredits$.
                // When a unit text exists for the lower-cased SKU, its {$} is replaced by the
                // credits per purchase; otherwise $amountCredits$ is removed.
                string name = requiredTickets > 1 ? I18n.I18n.Get("EvletroTicketing_ConfirmTemplate_MultiPurchase") : I18n.I18n.Get("EvletroTicketing_ConfirmTemplate_SinglePurchase");
                name = name.Replace("$quantity$", Convert.ToString(requiredTickets));
                name = name.Replace("$ticketname$", _currentShoppingCartItem.ChildProduct.ParentProduct.Name);
                string i18nKey = "EvletroTicketing_UnitTemplate_" + chargeSKU.ToLower();
                if (I18n.I18n.Has(i18nKey))
                {
                    name = name.Replace("$amountCredits$", " (" + I18n.I18n.Get(i18nKey).Replace("{$}", Convert.ToString(numberOfCreditsToAdd)) + ")");
                }
                else
                {
                    name = name.Replace("$amountCredits$", "");
                }
                _ticketname.Text = name;
            }
            else
            {
                // There are enough credits, so only the child name is shown and no new price is
                // written.
                _ticketname.Text = _currentShoppingCartItem.ChildProduct.Name;
            }

            _ticketname.IsVisible = true;
        }

        /// <summary>
        /// Shows its own price and name only for products without any charge SKU, and leaves both
        /// labels to FillCreditInfoView for credit products. An empty SKU from the parent still
        /// counts as having one.
        /// </summary>
        protected void UpdatePriceText()
        {
            string chargeSKU = _currentShoppingCartItem.ChildProduct.CreditProductInfo.ChargeSKU;
            if (string.IsNullOrEmpty(chargeSKU))
            {
                chargeSKU = _currentShoppingCartItem.ChildProduct.ParentProduct.CreditProductInfo.ChargeSKU;
            }

            if (chargeSKU == null)
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    CultureInfo c = new CultureInfo(Efa.Basic.Ticket.DEFAULT_CULTURE);
                    _priceText.Text = _currentShoppingCartItem.ChildProduct.Price.ToString("c", c) ?? "";
                    _priceText.IsVisible = true;
                    _ticketname.Text = _currentShoppingCartItem.ChildProduct.Name;
                    _ticketname.IsVisible = true;
                });
            }
        }

        /// <summary>
        /// Entry point. It stores the preset, shows the lock hint for presets that may not be
        /// changed and takes over their origin stop, resets the view and starts the walk at level 0
        /// with all child products. A deviceId option, if the product has one, is filled from the
        /// installid app setting and passed on as implied.
        /// </summary>
        public void SetProduct(EvletroTicketingParentProduct product, EvletroTicketingProductData presetProductData = null)
        {
            _predefinedProductData = presetProductData;

            // Snippet for the userinterface to allow/restrict editing of predefined values
            if (_predefinedProductData != null)
            {
                _preDefinedInfoHintText.IsVisible = !_predefinedProductData.ValueChangeAllowed;
                _originStop = _predefinedProductData.OriginStop;
            }

            _product = product;

            RefreshBaseView();

            Dictionary<EvletroTicketingCustomOption, string> customOptions = new Dictionary<EvletroTicketingCustomOption, string>();
            if (_product.HasCustomOption("deviceId"))
            {
                customOptions.Add(_product.GetCustomOption("deviceId"), (string)ProfileManager.Instance.GetAppSetting("installid"));
            }

            GoTo(0, _product.ChildProducts.ToList(), customOptions);
        }

        /// <summary>
        /// The stop is stored even when no view exists yet, and CreateCustomOptionView applies it
        /// later.
        /// </summary>
        public void SetDestinationStop(Odv destinationStop)
        {
            _destinationStop = destinationStop;
            if (_destinationStopView != null)
            {
                _destinationStopView.SetStop(destinationStop);
            }
        }

        /// <summary>
        /// Besides storing and showing the stop, a non-null stop with stop zone requests enabled
        /// clears the relation view and asks for the stop's relation keys for today. The child's
        /// preisstufe value is used as the tariff level when present. _currentShoppingCartItem must
        /// be set by then.
        /// </summary>
        public void SetOriginStop(Odv originStop)
        {
            _originStop = originStop;
            if (_originStopView != null)
            {
                _originStopView.SetStop(originStop);
            }

            if (originStop != null && AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_UseStopZoneRequest)
            {
                if (_relationIdCustomOptionView != null)
                {
                    _relationIdCustomOptionView.SetSelectedValue(null);
                    _relationIdCustomOptionView.SetPredefinedValue(null, null, false);
                }

                string tariffLevel = null;
                if (_currentShoppingCartItem.ChildProduct.ConfigurableOptions.ContainsKey("preisstufe"))
                {
                    tariffLevel = _currentShoppingCartItem.ChildProduct.ConfigurableOptions["preisstufe"].Value;
                }
                
                // The date is local time in yyyyMMdd form; the response arrives in
                // OnResponseReceived because this view is the listener.
                new StopZoneRequest(originStop, DateTime.Now.ToString("yyyyMMdd"), tariffLevel, this).Start();
            }
        }

        /// <summary>
        /// Selects the key's string form in the relation and product instance views when they
        /// exist; nothing is written to the cart directly here.
        /// </summary>
        public virtual void SetRelationKey(RelationKey relKey)
        {
            if (_relationIdCustomOptionView != null)
            {
                _relationIdCustomOptionView.SetSelectedValue(relKey.ToString());
            }
            if (_originProductInstanceCustomOptionView != null)
            {
                _originProductInstanceCustomOptionView.SetSelectedValue(relKey.ToString());
            }
        }

        /// <summary>
        /// The only place that enables the button. It is called after each value change and at the
        /// end of InitCustomOptions, and it needs a cart item.
        /// </summary>
        protected void TryToAllowPurchase()
        {
            if (_currentShoppingCartItem.IsReadyToPurchase())
            {
                
                _addtocartButton.IsEnabled = true;
                _hintText.IsVisible = false;

                UpdatePriceText();
            }
            else
            {
                _addtocartButton.IsEnabled = false;
                MarkMissingRequiredOptions();
            }
        }

        public void OnAborted(HttpRequest request)
        {
            // Not Used
        }

        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
            // Not Used
        }

        /// <summary>
        /// Handles only StopZoneRequest responses. Relation keys with an ID become the choices of
        /// the relation view; the field is checked again on the main thread because it may change
        /// before the queued call runs. If no key has an ID, a NoRelationId error is raised.
        /// </summary>
        public virtual void OnResponseReceived(HttpRequest request)
        {
            if (request is StopZoneRequest)
            {
                Odv theOdv = ((StopZoneRequest)request).Odv;

                List<RelationKey> relKeysWithId = theOdv.AdditionalStopInfo.RelationKeys.Where((relKey) => relKey.ID != null).ToList();

                // All stops that are now in the result are also in the relid-customoption
                if (relKeysWithId.Count > 0)
                {
                    if (_relationIdCustomOptionView != null)
                    {
                        MainThreadHelper.InvokeOnMainThread(() => { if (_relationIdCustomOptionView != null) _relationIdCustomOptionView.SetPredefinedValue(relKeysWithId); });      
                    }
                }
                else
                {
                    _onError?.Invoke(this, new EvletroTicketingError(EvletroTicketingError.ErrorTypes.NoRelationId) { MessageOverride = I18n.I18n.Get("EvletroTicketing_Hint_NoRelationIdFound") });                    
                }

                
            }
        }

        /// <summary>
        /// Lets subclasses raise the private OnError delegate.
        /// </summary>
        protected void InvokeError(EvletroTicketingError error)
        {
            _onError?.Invoke(this, error);
        }

        /// <summary>
        /// Lets subclasses raise the private OnJourneyRequestRequired delegate.
        /// </summary>
        protected void InvokeJourneyRequestRequired()
        {
            _onJourneyRequestRequired?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// State of one configurable option level in GoTo.
        /// </summary>
        protected class EvletroTicketingProductViewState
        {
            /// <summary>
            /// Index into _product.ConfigurableOptions, equal to the state's position in
            /// _crawlingLevels.
            /// </summary>
            public int level;
            /// <summary>
            /// Grid children added for this level; GoTo removes them when it truncates from this
            /// level.
            /// </summary>
            public List<View> relatedViews = new List<View>();
            /// <summary>
            /// State of the level before, or null for the first level.
            /// </summary>
            public EvletroTicketingProductViewState previousState;
            /// <summary>
            /// Child products that still match the choices of earlier levels; crawling this list
            /// with the level's choice gives the next level's list.
            /// </summary>
            public List<EvletroTicketingChildProduct> remainingChildProducts;
        }
    }
}
