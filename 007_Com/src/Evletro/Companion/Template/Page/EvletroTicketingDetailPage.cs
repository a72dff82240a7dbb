/*
 * Shows the details of one purchased ticket held in Order, and starts ticket actions from buttons.
 * CreatePageLayout builds the view tree: a scroll view of labels, a tappable barcode image, a
 * conditions box and logos, with an upcount view layered over its top inside an AbsoluteLayout. On
 * first navigation, FillContent copies the order's fields and custom options into those views.
 * Each time the page becomes visible or the app resumes, Resume syncs server time, starts the
 * upcount view, raises screen brightness and refreshes visibility; Pause reverses this. Release,
 * repurchase and cancellation results arrive from _ticketingManager callbacks and are marshalled
 * back to the main thread.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Views;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
  /// <summary>
  /// Order must be assigned before the page is navigated to, because Resume and the event handlers
  /// dereference it without a null check.
  /// </summary>
  public class EvletroTicketingDetailPage : AbstractEvletroTicketingPage
  {
    //------------------------- FACTORY -------------------------
    public static Type TEMPLATE_TYPE = typeof(EvletroTicketingDetailPage);

    public static EvletroTicketingDetailPage CreateInstance()
    {
      return (EvletroTicketingDetailPage) Activator.CreateInstance(TEMPLATE_TYPE);
    }


    //------------------------- Page-attributes -------------------------
    protected StackLayout _bottomLogoLayout;
    protected Image _evletroTicketingLogoBottom;
    /// <summary>
    /// _idTop is not created by this class; FillContent writes the ticket ID only when a subclass
    /// has created it.
    /// </summary>
    protected Label _organisationName, _idTop;
    /// <summary>
    /// _eavCode, _extraTariffItems and _priceLevel are never created here, so FillContent only
    /// fills the matching custom options when a subclass has created these labels.
    /// </summary>
    protected Label _eavCode, _extraTariffItems, _originPlace, _productName, _price, _priceLevel, _validFrom, _validUntil;
    protected Label _locationInfoPlace, _locationInfoStop, _locationInfoArea, _relationId;
    protected Label _zoneFrom, _zoneTo, _zoneVia, _licensePlate;
    protected ScaledImage _qrcode;
    protected Label _ticketHolder, _fixedConditions, _conditions, _purchasedTimestamp;
    protected EvletroTicketingUpcountView _upcountView;
    /// <summary>
    /// _cancelSubscriptionButton is not created by this class; while it stays null, FillContent
    /// skips the subscription status check entirely.
    /// </summary>
    protected EvletroButton _repurchasebutton, _releaseTicketButton, _cancelSubscriptionButton;

    public EvletroTicketingPurchasedTicket Order { get; set; }

    /// <summary>
    /// This separate controller drives the please-wait indicator for ticket release and is paused
    /// in Pause. CancelSubscriptionButton_Clicked uses the page's own ShowPleaseWait instead.
    /// </summary>
    protected PageController _fakePageController = new DefaultPageController();
    /// <summary>
    /// -2 is a "nothing saved yet" marker: ResetScreenBrightness restores only values above -2, so
    /// leaving the page before any Resume does not touch the brightness.
    /// </summary>
    private float _originalScreenBrightness = -2;

    protected override View CreatePageLayout()
    {
      // An AbsoluteLayout is used so the upcount view added at the end can sit on top of the
      // scroll view instead of scrolling with the content.
      AbsoluteLayout mainLayout = new AbsoluteLayout
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
      };

      ScrollView scrollView = new ScrollView
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
      };
      mainLayout.Children.Add(scrollView);
      // With AbsoluteLayoutFlags.All, the rectangle (0, 0, 1, 1) is proportional and makes the
      // scroll view fill the whole page.
      AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
      AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

      // LAYOUT

      StackLayout layout = new StackLayout()
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Margin = EvletroThickness.Thickness(12.0, 54.0, 12.0, 0.0)
      };
      // The 54-unit top margin starts the content below the page's top edge, where the upcount
      // view is placed at y 0 over the scroll view.
      scrollView.Content = layout;

      // Two columns in one row: the star column takes the option labels on the left, and the auto
      // column sizes to the logo, price and buttons on the right.
      Grid topInfoLayout = new Grid()
      {
        HorizontalOptions = LayoutOptions.FillAndExpand
      };
      topInfoLayout.ColumnDefinitions.Add(new ColumnDefinition
      {
        Width = GridLength.Star
      });
      topInfoLayout.ColumnDefinitions.Add(new ColumnDefinition
      {
        Width = GridLength.Auto
      });
      topInfoLayout.RowDefinitions.Add(new RowDefinition
      {
        Height = GridLength.Auto
      });
      layout.Children.Add(topInfoLayout);

      StackLayout customOptionInfoLayout = new StackLayout()
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Spacing = 0
      };
      // This is called before the right column is built, so an overriding
      // FillCustomOptionInfoLayout cannot rely on _price or the buttons existing yet.
      FillCustomOptionInfoLayout(customOptionInfoLayout);
      topInfoLayout.Children.Add(customOptionInfoLayout, 0, 0);

      StackLayout topLayout = new StackLayout()
      {
        Spacing = 0
      };

      // If no dedicated top variant of the logo exists, the generic logo is used, which is also
      // the one placed at the bottom.
      Image evletroTicketingLogoTop = new Image()
      {
        Margin = EvletroThickness.Thickness(0, 4, 0, 4),
        Source =
          ImageHelper.IconExists("mentzticketing_logo_top")
            ? ImageHelper.GetImageSource("mentzticketing_logo_top")
            : ImageHelper.GetImageSource("mentzticketing_logo"),
        HorizontalOptions = LayoutOptions.End
      };
      topLayout.Children.Add(evletroTicketingLogoTop);
      _price = new Label
      {
        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
        FontAttributes = FontAttributes.Bold,
        HorizontalOptions = LayoutOptions.End
      };
      topLayout.Children.Add(_price);

      _repurchasebutton = new EvletroButton(I18n.Get("EvletroTicketing_Repurchase"),
        EvletroButton.ButtonShape.RECTANGLE)
      {
        HorizontalOptions = LayoutOptions.End,
        EvletroButtonMargin = 6,
        TextColor = Color.Black
      };
      _repurchasebutton.Clicked += Repurchasebutton_Clicked;
      topLayout.Children.Add(_repurchasebutton);

      // The release button starts hidden. UpdateContent only ever hides it, so it stays hidden
      // unless other code makes it visible.
      _releaseTicketButton = new EvletroButton(I18n.Get("EvletroTicketing_ReleaseTicket"),
        EvletroButton.ButtonShape.RECTANGLE)
      {
        HorizontalOptions = LayoutOptions.End,
        EvletroButtonMargin = 6,
        TextColor = Color.Black,
        IsVisible = false
      };
      _releaseTicketButton.Clicked += ReleaseTicketButton_Clicked;
      topLayout.Children.Add(_releaseTicketButton);

      topInfoLayout.Children.Add(topLayout, 1, 0);


      _qrcode = new ScaledImage()
      {
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        IsVisible = false,
        Margin = EvletroThickness.Thickness(13.0)
      };
      TapGestureRecognizer qrGestureRecognizer = new TapGestureRecognizer();
      // A tap asks the image to flip. When the device has animations disabled, Flip reports that,
      // and the user is told why nothing happened.
      qrGestureRecognizer.Tapped += async (sender, e) =>
      {
        var result = _qrcode.Flip();
        if (result == ScaledImage.FlipAnimationResult.AnimationDisabled)
        {
          await DisplayAlert(I18n.Get("Information"), I18n.Get("EvletroTicketing_Hint_AnimationsDisabled"), I18n.Get("Ok"));
        }
      };
      _qrcode.GestureRecognizers.Add(qrGestureRecognizer);
      layout.Children.Add(_qrcode);

      Label fixedConditionTitle = new Label
      {
        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
        Text = I18n.Get("EvletroTicketing_Conditions_Title")
      };
      _fixedConditions = new Label
      {
        Style = Application.Current.Resources["LabelMediumStyle"] as Style
      };
      _conditions = new Label
      {
        Style = Application.Current.Resources["LabelMediumStyle"] as Style
      };

      // The grey box groups the fixed title, the order or default conditions, and the order
      // description. FillContent fills the latter two as multi-line formatted text.
      StackLayout conditionsLayout = new StackLayout()
      {
        Orientation = StackOrientation.Vertical,
        Padding = new Thickness(13.0),
        Margin = EvletroThickness.Thickness(0.0, 13.0, 0.0, 0.0),
        BackgroundColor = Color.FromHex("#ffbfbfbf"),
      };
      conditionsLayout.Children.Add(fixedConditionTitle);
      conditionsLayout.Children.Add(_fixedConditions);
      conditionsLayout.Children.Add(_conditions);
      layout.Children.Add(conditionsLayout);

      _bottomLogoLayout = new StackLayout()
      {
        Orientation = StackOrientation.Horizontal
      };

      _evletroTicketingLogoBottom = new Image()
      {
        Margin = EvletroThickness.Thickness(0.0, 16.0, 0.0, 0.0),
        HorizontalOptions = LayoutOptions.Start,
        Source = ImageHelper.GetImageSource("mentzticketing_logo")
      };
      _bottomLogoLayout.Children.Add(_evletroTicketingLogoBottom);
      layout.Children.Add(_bottomLogoLayout);

      // _organisationName
      _organisationName = new Label()
      {
        Style = Application.Current.Resources["LabelLargeStyle"] as Style,
        Text = I18n.Get("EvletroTicketing_Organisation"),
        FontAttributes = FontAttributes.Bold,
        Margin = EvletroThickness.Thickness(0.0, 5.0, 0.0, 13.0)
      };
      layout.Children.Add(_organisationName);

      _purchasedTimestamp = new Label
      {
        Style = Application.Current.Resources["LabelMediumStyle"] as Style
      };
      layout.Children.Add(_purchasedTimestamp);

      // Height-Placeholder to allow scrolling positions towards upcountView.
      layout.Children.Add(new Grid { HeightRequest = 400 });



      // Create upcountView
      _upcountView = EvletroTicketingUpcountView.CreateInstance();
      mainLayout.Children.Add(_upcountView);
      // Only the width is proportional (1 = full page width). X, y and height are absolute, so the
      // overlay's height is fixed to the HeightRequest it had when it was created.
      AbsoluteLayout.SetLayoutBounds(_upcountView, new Rectangle(0, 0, 1, _upcountView.HeightRequest));
      AbsoluteLayout.SetLayoutFlags(_upcountView, AbsoluteLayoutFlags.WidthProportional);

      return mainLayout;
    }

    /// <summary>
    /// Only the confirmation and the request happen here. The outcome arrives through
    /// OnTicketReleased or OnTicketingError, which hide the wait indicator. Those handlers are
    /// attached only between OnNavigatedTo and OnNavigatedFrom.
    /// </summary>
    protected async void ReleaseTicketButton_Clicked(object sender, EventArgs e)
    {
      var answer = await DisplayAlert(I18n.Get("Information"),
        I18n.Get("EvletroTicketing_Hint_ReleaseTicket"), I18n.Get("Confirm"), I18n.Get("Cancel"));
      if (answer)
      {
        _fakePageController.ShowPleaseWait();
        _ticketingManager.ReleaseTicket(Order);
      }
    }

    /// <summary>
    /// Virtual so subclasses can build their own option column. FillContent null-checks only
    /// _idTop, _originPlace, _locationInfoPlace, _relationId, _eavCode, _priceLevel and
    /// _extraTariffItems, so an override must still create labels such as _productName, _zoneFrom,
    /// _validFrom, _locationInfoStop and _ticketHolder.
    /// </summary>
    protected virtual void FillCustomOptionInfoLayout(StackLayout layout)
    {
      _productName = new Label()
      {
        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
        FontAttributes = FontAttributes.Bold,
        LineBreakMode = LineBreakMode.WordWrap,
        Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 3.0)
      };
      layout.Children.Add(_productName);

      _originPlace = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_originPlace);

      _validFrom = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_validFrom);

      _zoneFrom = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_zoneFrom);

      _zoneTo = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_zoneTo);

      _zoneVia = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_zoneVia);

      _locationInfoPlace = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_locationInfoPlace);

      _locationInfoStop = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_locationInfoStop);
      
      _validUntil = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_validUntil);

      _locationInfoArea = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_locationInfoArea);

      _relationId = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_relationId);

      _licensePlate = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap,
        IsVisible = false
      };
      layout.Children.Add(_licensePlate);

      _ticketHolder = new Label()
      {
        Style = Application.Current.Resources["LabelSmallStyle"] as Style,
        LineBreakMode = LineBreakMode.WordWrap
      };
      layout.Children.Add(_ticketHolder);
    }

    /// <summary>
    /// Converts the order into product data on a worker thread, then decides on the main thread
    /// whether to open the product page, offer switching to trips, or report that repurchase is
    /// impossible.
    /// </summary>
    protected void Repurchasebutton_Clicked(object sender, EventArgs e)
    {
      CancellationTokenSource cts = new CancellationTokenSource();
      // Cancelling the progress dialog cancels the token. This stops the worker from starting if
      // it has not yet started, and the check below drops the result if the conversion finishes
      // after cancellation.
      ShowProgressDialog(s => cts.Cancel());

      Task.Run(() =>
      {
        EvletroTicketingProductData productData = _ticketingManager.ConvertOrderToProductData(Order);
        // Cancel-check
        if (cts.IsCancellationRequested)
          return;


        HideProgressDialog();
        MainThreadHelper.InvokeOnMainThread(async () =>
        {

          // A null result means the order cannot be converted. A result whose child product is a
          // fake catalog product cannot be reopened as a product page, so the user is offered the
          // trips section instead.
          if (productData != null && !productData.ChildProduct.IsFakeCatalogProduct)
          {
            await NavigationManager.Instance.PushAsync(new EvletroTicketingProductPage
            {
              PredefinedProductData = productData
            });
          }
          else if (productData != null && productData.ChildProduct.IsFakeCatalogProduct)
          {

            var answer = await DisplayAlert(I18n.Get("Information"),
              I18n.Get("EvletroTicketing_Hint_RepurchaseNotPossible_DynamicProduct"),
              I18n.Get("Yes"), I18n.Get("Cancel"));
            if (answer)
            {
              // switch section and clear stack
              NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
              // Removing from the top down keeps the indices of the remaining entries valid.
              // Stopping at index 1 keeps the root page, so only the root remains on this
              // navigation stack.
              for (int i = this.Navigation.NavigationStack.Count - 1; i > 0; i--) {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[i]);
              }
            }
          }
          else
          {
            await DisplayAlert(I18n.Get("Information"),
              I18n.Get("EvletroTicketing_Hint_RepurchaseNotPossible"), I18n.Get("Ok"));
          }
        });
      }, cts.Token);
    }

    /// <summary>
    /// ShowAlertDialog passes the label of the chosen button to the callback, so comparing it with
    /// positiveLabel tells confirm apart from Close.
    /// </summary>
    private void CancelSubscriptionButton_Clicked(object sender, EventArgs e)
    {
      var positiveLabel = I18n.Get("EvletroTicketing_CancelSubscription");
      var message = I18n.Get("EvletroTicketing_Hint_CancelSubscription");
      ShowAlertDialog(I18n.Get("EvletroTicketing_CancelSubscription"), message, positiveLabel, I18n.Get("Close"), action =>
      {
        if (positiveLabel.Equals(action))
        {
          ShowPleaseWait();
          // The first callback handles success and the second handles failure. Both may run off
          // the main thread, so UI work is posted back to it. On success, the button is hidden
          // because the subscription no longer applies.
          _ticketingManager.CancelSubscription(Order.AboId, (s, args) =>
          {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
              HidePleaseWait();
              _cancelSubscriptionButton.IsVisible = false;
              ShowAlertDialog(I18n.Get("EvletroTicketing_CancelSubscription"), I18n.Get("EvletroTicketing_CancelSubscription_Success"), I18n.Get("Ok"));
            });
          }, (s, args) =>
          {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
              HidePleaseWait();
              ShowAlertDialog(I18n.Get("Error"), I18n.Get("EvletroTicketing_Error_CancelSubscription"), I18n.Get("Ok"));
            });
            });
        }
      });
    }

    public override void OnNavigatedFrom(NavigationMode mode)
    {
      base.OnNavigatedFrom(mode);
      // Detaching here pairs with the attaching in OnNavigatedTo, so a page that is off screen no
      // longer reacts to release results or errors from the shared manager.
      _ticketingManager.OnTicketReleased -= TicketingManager_OnTicketReleased;
      _ticketingManager.OnTicketingError -= TicketingManager_OnTicketingError;
      MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppSleep");
      MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppResume");
      // Pause stops the upcount view and restores brightness when the page is left, in the same
      // way as an app sleep.
      Pause();
    }

    public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
    {
      base.OnNavigatedTo(mode, previousPageType);
      _ticketingManager.OnTicketReleased += TicketingManager_OnTicketReleased;
      _ticketingManager.OnTicketingError += TicketingManager_OnTicketingError;
      Title = I18n.Get("EvletroTicketing_TicketDetail_Title");
      // While the page is shown, app sleep and resume run Pause and Resume, so brightness and the
      // upcount view follow the app's foreground state.
      MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppSleep", sender =>
      {
        Pause();
      });
      MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppResume", sender =>
      {
        Resume();
      });
      // FillContent runs only for a fresh navigation. Returning to the page, for example via back,
      // keeps the existing content and does not add logos or subscription handlers again. Resume
      // below still runs every time.
      if (mode == NavigationMode.New)
      {
        FillContent();
      }

      Resume();
    }

    private void TicketingManager_OnTicketingError(object sender, EvletroTicketingError e)
    {
      MainThreadHelper.InvokeOnMainThread(() =>
      {
        _fakePageController.HidePleaseWait();
        // The message comes from the error object itself, so any ticketing error reported while
        // this page is shown appears here, not only release failures.
        DisplayAlert(I18n.Get("Information"), e.GetMessage(),
          I18n.Get("Ok"));
      });
    }

    private void TicketingManager_OnTicketReleased(object sender, EventArgs e)
    {
      MainThreadHelper.InvokeOnMainThread(async () =>
      {
        _fakePageController.HidePleaseWait();
        await DisplayAlert(I18n.Get("Information"),
         I18n.Get("EvletroTicketing_Hint_ReleaseTicket_Done"),
         I18n.Get("Ok"));
        // Before leaving, "OrderTab" is stored under the global key "SelectedTab" so it is
        // available after this page is popped.
        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("SelectedTab", "OrderTab");
        // The pop is animated only on iOS; other platforms pop without animation.
        await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
      });
    }

    private void Resume()
    {
      _ticketingManager.SyncServerTime();
      // DateTime ticks are 100-nanosecond units counted from year 1, and TicksPerMillisecond is
      // 10,000. For example, 50,000,000 ticks give 5,000 ms. The value is therefore milliseconds
      // since year 1, not since the Unix epoch.
      _upcountView.Start(Order.TransactionDateTime.Ticks/TimeSpan.TicksPerMillisecond);
      SetScreenBrightnessToMax();
      UpdateContent();
    }

    /// <summary>
    /// Pause can run more than once, for example on app sleep and then on navigating away. The
    /// brightness is restored to the same saved value each time.
    /// </summary>
    private void Pause()
    {
      _fakePageController.Pause();
      _upcountView.Stop();
      ResetScreenBrightness();
    }

    protected virtual void FillContent()
    {
      if (Order != null)
      {
        _upcountView.Order = Order;
        
        // The ticket's default culture is used for the currency symbol and format of the price,
        // independent of the UI language.
        var culture = new CultureInfo(Ticket.DEFAULT_CULTURE);
        if (_idTop != null)
        {
          _idTop.Text = Order.TicketID;
        }
        _productName.Text = Order.TicketName;
        // A price of zero or less hides the price label instead of showing a zero amount.
        if (Order.Price > 0)
        {
          _price.Text = Order.Price.ToString("c", culture);
        }
        else
        {
          _price.IsVisible = false;
        }
        string ticketHolderString = null;
        string labelText = null;
        string dateTimeFormat;
        // The format is the order's own ValidityFormat, or the UI culture's short date pattern
        // plus " HH:mm". For example, "dd.MM.yy" becomes "dd.MM.yyyy HH:mm"; a pattern already
        // using "yyyy" stays unchanged. The same format is used for the validity dates and the
        // purchase time.
        if (!string.IsNullOrEmpty(Order.ValidityFormat))
        {
          dateTimeFormat = Order.ValidityFormat;
        }
        else
        {
          dateTimeFormat = ((DateTimeFormatInfo)I18n.CULTURE.DateTimeFormat.Clone()).ShortDatePattern;
          if (!dateTimeFormat.Contains("yyyy") && dateTimeFormat.Contains("yy"))
          {
            dateTimeFormat = dateTimeFormat.Replace("yy", "yyyy");
          }
          dateTimeFormat += " HH:mm";
        }
        // Each option is matched by name, case-insensitively, against the first fitting branch.
        // Unmatched names are ignored. Values may carry several parts joined by '#', and each
        // branch decides how to split or rejoin them.
        foreach (EvletroTicketingCustomOption ticketingCustomOption in Order.CustomOptions.Keys)
        {
          if (ticketingCustomOption.Name.Equals("zoneFrom", StringComparison.OrdinalIgnoreCase))
          {
            // '#' separators become spaces, so a stored value "A#1" is shown as "A 1". The
            // translation's "{$}" placeholder receives the value.
            var zoneFromString = Order.CustomOptions[ticketingCustomOption].Replace('#', ' ');
            labelText = I18n.Get("EvletroTicketing_zoneFrom");
            labelText = labelText.Replace("{$}", zoneFromString);
            _zoneFrom.Text = labelText;
            _zoneFrom.IsVisible = true;
          }
          else if (ticketingCustomOption.Name.Equals("zoneTo", StringComparison.OrdinalIgnoreCase))
          {
            var zoneToString = Order.CustomOptions[ticketingCustomOption].Replace('#', ' ');
            labelText = I18n.Get("EvletroTicketing_zoneTo");
            labelText = labelText.Replace("{$}", zoneToString);
            _zoneTo.Text = labelText;
            _zoneTo.IsVisible = true;
          } else if (ticketingCustomOption.Name.Equals("zoneVia", StringComparison.OrdinalIgnoreCase) && !"-".Equals(Order.CustomOptions[ticketingCustomOption]))
          {
            var zoneToString = Order.CustomOptions[ticketingCustomOption].Replace('#', ' ');
            labelText = I18n.Get("EvletroTicketing_zoneVia");
            labelText = labelText.Replace("{$}", zoneToString);
            _zoneVia.Text = labelText;
            _zoneVia.IsVisible = true;
            
          } else if (ticketingCustomOption.Name.Equals("originStop", StringComparison.OrdinalIgnoreCase) || ticketingCustomOption.Name.Equals("jp_originStop", StringComparison.OrdinalIgnoreCase))
          {
            // Stripping "jp_" lets both option names share the translation keys
            // "EvletroTicketing_originStop" and "EvletroTicketing_originStop_Place".
            var ticketingCustomOptionName = ticketingCustomOption.Name.Replace("jp_", "");
            var place = "";
            var stop = "";
            // For "Stop#Town", parts[0] is the stop and parts[1] the town. A value without '#' is
            // treated as the town alone, leaving the stop empty.
            var originStopStringParts = Order.CustomOptions[ticketingCustomOption].Split('#');
            if (originStopStringParts.Length > 1)
            {
              place = originStopStringParts[1];
              stop = originStopStringParts[0];
            }
            else
            {
              place = originStopStringParts[0];
            }

            // With a stop and a place label available, the stop goes into _locationInfoPlace.
            // Without that label, the stop is appended to the town: "Stop#Town" then shows as
            // "Town, Stop". This class always creates the label, so the append path only applies
            // when a subclass leaves it null.
            if (!string.Empty.Equals(stop))
            {
              if (_locationInfoPlace != null)
              {
                labelText = I18n.Get($"EvletroTicketing_{ticketingCustomOptionName}_Place");
                labelText = labelText.Replace("{$}", stop);
                _locationInfoPlace.Text = labelText;
                _locationInfoPlace.IsVisible = true;
              }
              else
              {
                place += ", " + stop;
              }
            }
            
            labelText = I18n.Get($"EvletroTicketing_{ticketingCustomOptionName}");
            labelText = labelText.Replace("{$}", place);
            _locationInfoStop.Text = labelText;
            _locationInfoStop.IsVisible = true;

          }
          else if (ticketingCustomOption.Name.Equals("originPlace", StringComparison.OrdinalIgnoreCase))
          {
            if (_originPlace != null)
            {
              var originPlaceString = Order.CustomOptions[ticketingCustomOption];
              // "A#B" is shown reversed as "B, A". A value without '#' is shown as is.
              var originPlaceStringParts = originPlaceString.Split('#');
              if (originPlaceStringParts.Length > 1)
              {
                originPlaceString = originPlaceStringParts[1] + ", " + originPlaceStringParts[0];
              }
              labelText = I18n.Get("EvletroTicketing_originPlace");
              labelText = labelText.Replace("{$}", originPlaceString);
              _originPlace.Text = labelText;
              _originPlace.IsVisible = true;
            }
          }
          else if (ticketingCustomOption.Name.Equals("validFrom", StringComparison.OrdinalIgnoreCase))
          {
            labelText = I18n.Get("EvletroTicketing_validFrom");
            // The translation carries a "-oclock-" marker, which becomes the o'clock word only if
            // the format shows hours or minutes. The default format always contains "HH", so only
            // an order's own ValidityFormat can remove it.
            if (dateTimeFormat.Contains("H") || dateTimeFormat.Contains("h") || dateTimeFormat.Contains("mm"))
            {
              labelText = labelText.Replace("-oclock-", I18n.Get("EvletroTicketing_OClock"));
            }
            else
            {
              labelText = labelText.Replace("-oclock-", "");
            }
            string dateText;
            try
            {
              DateTime datetimeUtc;
              // The value is parsed with the ticketing system's format first, falling back to a
              // 12-hour "yyyy-MM-dd h:mm:ss tt" form. The null provider means the current
              // culture's conventions apply to the fallback's AM/PM designator.
              try
              {
                 datetimeUtc = DateTime.ParseExact(Order.CustomOptions[ticketingCustomOption],
                    EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null);
              }
              catch (Exception)
              {
                datetimeUtc = DateTime.ParseExact(Order.CustomOptions[ticketingCustomOption],
                    "yyyy-MM-dd h:mm:ss tt", null);
              }
              // The parsed time is treated as UTC and converted to the configured system time
              // zone. Any failure in either parse or the conversion is caught below, and the label
              // shows "Error" instead.
              var datetime = TimeZoneInfo.ConvertTimeFromUtc(datetimeUtc,
                AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
              dateText = datetime.ToString(dateTimeFormat);
            }
            catch (Exception)
            {
              dateText = "Error";
            }
            labelText = labelText.Replace("{$}", dateText);
            _validFrom.Text = labelText;
            _validFrom.IsVisible = true;
          }
          else if (ticketingCustomOption.Name.Equals("validUntil", StringComparison.OrdinalIgnoreCase))
          {
            labelText = I18n.Get("EvletroTicketing_validUntil");
            if (dateTimeFormat.Contains("H") || dateTimeFormat.Contains("h") || dateTimeFormat.Contains("mm"))
            {
              labelText = labelText.Replace("-oclock-", I18n.Get("EvletroTicketing_OClock"));
            }
            else
            {
              labelText = labelText.Replace("-oclock-", "");
            }
            string dateText;
            try
            {
              DateTime datetimeUtc;
              try
              {
                datetimeUtc = DateTime.ParseExact(Order.CustomOptions[ticketingCustomOption],
                  EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null);
              }
              catch (Exception)
              {
                datetimeUtc = DateTime.ParseExact(Order.CustomOptions[ticketingCustomOption],
                  "yyyy-MM-dd h:mm:ss tt", null);
              }
              var datetime = TimeZoneInfo.ConvertTimeFromUtc(datetimeUtc,
                AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
              dateText = datetime.ToString(dateTimeFormat);
            }
            catch (Exception)
            {
              dateText = "Error";
            }
            labelText = labelText.Replace("{$}", dateText);
            _validUntil.Text = labelText;
            _validUntil.IsVisible = true;
          }
          else if (ticketingCustomOption.Name.Equals("ticketHolder", StringComparison.OrdinalIgnoreCase))
          {
            // The holder text is only remembered here and applied after the loop, so it takes
            // precedence over the user-name fallback below.
            ticketHolderString = Order.CustomOptions[ticketingCustomOption];
          }
          else if (ticketingCustomOption.Name.Equals("licensePlate", StringComparison.OrdinalIgnoreCase))
          {
            var licensePlate = Order.CustomOptions[ticketingCustomOption];
            labelText = I18n.Get("EvletroTicketing_licensePlate");
            labelText = labelText.Replace("{$}", licensePlate);
            _licensePlate.Text = labelText;
            _licensePlate.IsVisible = true;
          }
          else if (_relationId != null && ticketingCustomOption.Name.EndsWith("relationId", StringComparison.OrdinalIgnoreCase))
          {
            var relationIdString = Order.CustomOptions[ticketingCustomOption];
            relationIdString = relationIdString.Split('#')[0];
            labelText = I18n.Get("EvletroTicketing_relationId");
            labelText = labelText.Replace("{$}", relationIdString);
            _relationId.Text = labelText;
            _relationId.IsVisible = true;
          
          } else if (ticketingCustomOption.Name.Equals("originProductInstance", StringComparison.OrdinalIgnoreCase))
          {
            var originProductInstanceString = Order.CustomOptions[ticketingCustomOption];
            var originProductInstanceStringParts = originProductInstanceString.Split('#');
            // Only the second '#' part is shown, and it goes into the area label, not a dedicated
            // one.
            if (originProductInstanceStringParts.Length > 1)
            {
              originProductInstanceString = originProductInstanceStringParts[1];
            }
            labelText = I18n.Get("EvletroTicketing_originProductInstance");
            labelText = labelText.Replace("{$}", originProductInstanceString);
            _locationInfoArea.Text = labelText;
            _locationInfoArea.IsVisible = true;
          } else if (_eavCode != null && ticketingCustomOption.Name.Equals("eav_code", StringComparison.OrdinalIgnoreCase))
          {
            var eavcodeString = Order.CustomOptions[ticketingCustomOption];
            labelText = I18n.Get("EvletroTicketing_eavcode");
            labelText = labelText.Replace("{$}", eavcodeString);
            _eavCode.Text = labelText;
            _eavCode.IsVisible = true;
          } else if (_priceLevel != null && ticketingCustomOption.Name.Equals("priceLevel", StringComparison.OrdinalIgnoreCase))
          {
            var priceLevelString = Order.CustomOptions[ticketingCustomOption];
            labelText = I18n.Get("EvletroTicketing_priceLevel");
            labelText = labelText.Replace("{$}", priceLevelString);
            _priceLevel.Text = labelText;
            _priceLevel.IsVisible = true;
          } else if (_extraTariffItems != null && ticketingCustomOption.Name.Equals("extraTariffItems", StringComparison.OrdinalIgnoreCase))
          {
            var extraTariffItemsString = Order.CustomOptions[ticketingCustomOption];
            labelText = I18n.Get("EvletroTicketing_extraTariffItems");
            labelText = labelText.Replace("{$}", extraTariffItemsString);
            _extraTariffItems.Text = labelText;
            _extraTariffItems.IsVisible = true;
          }
        }
        // Without a ticketHolder option, a "name#title#birthdate" string is built. Title and
        // birthdate are filled only when the configured holder selection contains "TITLE" or
        // "BIRTHDATE"; otherwise their slots stay empty between the '#' separators.
        if (ticketHolderString == null)
        {
          if (Order.UserName != null)
          {
            ticketHolderString = Order.UserName;
            ticketHolderString += "#";
            if (Order.Gender != null && AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("TITLE"))
              ticketHolderString += Order.Gender;
            ticketHolderString += "#";
            if (Order.Birthdate != null && AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("BIRTHDATE"))
              ticketHolderString += Order.Birthdate;
            UpdateTicketHolder(ticketHolderString);
          }
          else
          {
            // With no user name on the order, the stored user data is fetched off the main thread.
            // The resulting "First Last##" has an empty birthdate, so UpdateTicketHolder shows the
            // name only.
            Task.Factory.StartNew(() =>
            {
            var userData = _ticketingManager.GetUserData(false, false);
            ticketHolderString = userData.Firstname + " " + userData.Lastname;
            ticketHolderString += "#";
            ticketHolderString += "#";
            MainThreadHelper.InvokeOnMainThread(() =>
            {
              UpdateTicketHolder(ticketHolderString);
            });
            });
          }
        }
        else
        {
          UpdateTicketHolder(ticketHolderString);
        }

        // cancel subscription
        string aboId = Order.AboId;
        if (_cancelSubscriptionButton != null)
        {
          _cancelSubscriptionButton.IsVisible = false;
          if (!string.IsNullOrEmpty(aboId))
          {
            // The button stays hidden until the status check reports an active subscription for
            // this AboId. An empty AboId never shows it.
            this._ticketingManager.CheckSubscriptionStatus(aboId, isSubscribed =>
            {
              MainThreadHelper.InvokeOnMainThread(() =>
              {
                _cancelSubscriptionButton.IsVisible = isSubscribed;
              });
            }, (sender, e) =>
            {
              ShowAlertDialog(I18n.Get("Error"), I18n.Get("EvletroTicketing_Error_CheckSubscription"), I18n.Get("Ok"));
            }
            );
            _cancelSubscriptionButton.Clicked += CancelSubscriptionButton_Clicked;
          }
        }
        
        if (Order.Barcode != null)
        {
          _qrcode.ScaleFactor = 4f;
          // The barcode is base64 image data. The stream factory decodes it again each time the
          // image source opens a stream. The decoded image is drawn at scale 4, while the invalid
          // placeholder below keeps scale 1 with wider side margins.
          _qrcode.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Order.Barcode)));
        }
        else
        {
          _qrcode.ScaleFactor = 1f;
          _qrcode.Margin = EvletroThickness.Thickness(42, 13);
          _qrcode.Source = ImageHelper.GetImageSource("mentzticketing_ticket_qr_invalid");
        }
        // Regardless of which image was chosen, the barcode area is shown only for a ticket whose
        // validity is currently Valid. UpdateContent re-evaluates this on every Resume.
        _qrcode.IsVisible = Order.GetValidity() == EvletroTicketingPurchasedTicket.TicketValidity.Valid;
        int counter = 0;
        if (_fixedConditions != null)
        {
          // The split token is the two characters backslash and n, not a real newline. For
          // example, the stored text "A\nB" becomes spans "A", newline, "B". Without order
          // conditions, the translated default conditions are used.
          var stringSplit = (Order.Conditions != null ? Order.Conditions : I18n.Get("EvletroTicketing_Conditions")).Split(new string[]
          {
            "\\n"
          }, StringSplitOptions.None);
          FormattedString formattedString = new FormattedString();
          foreach (string str in stringSplit)
          {
            if (counter > 0)
            {
              formattedString.Spans.Add(new Span()
              {
                Text = Environment.NewLine
              });
            }
            formattedString.Spans.Add(new Span()
            {
              Text = str
            });
            ++counter;
          }
          _fixedConditions.FormattedText = formattedString;
        }
        if (_conditions != null)
        {
          // A null description becomes an empty string, so the label gets one empty span rather
          // than staying unset.
          var description = "";
          if (Order.Description != null)
            description = Order.Description;
          var descriptionParts = description.Split(new string[]
          {
            "\\n"
          }, StringSplitOptions.None);
          FormattedString formattedString = new FormattedString();
          counter = 0;
          foreach (string str in descriptionParts)
          {
            if (counter > 0)
            {
              formattedString.Spans.Add(new Span()
              {
                Text = Environment.NewLine
              });
            }
            formattedString.Spans.Add(new Span()
            {
              Text = str
            });
            ++counter;
          }
          _conditions.FormattedText = formattedString;
        }
        var purchasedOnString = I18n.Get("EvletroTicketing_PurchasedAt");
        // The transaction time is converted from UTC to the configured system zone and formatted
        // with the same dateTimeFormat as the validity dates.
        purchasedOnString = purchasedOnString.Replace("{$}", TimeZoneInfo.ConvertTimeFromUtc(Order.TransactionDateTime, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone).ToString(dateTimeFormat));
        _purchasedTimestamp.Text = purchasedOnString;

        if (_bottomLogoLayout != null)
        {
          if (Order.Provider != null)
          {
            var bottomLogoImage = ImageHelper.GetImageSource($"mentzticketing_logo_provider_{Order.Provider}");
            // A provider logo is added only if no image in the bottom row already has an equal
            // source, so filling the same page again does not stack duplicate logos.
            if (_bottomLogoLayout.Children.FirstOrDefault(v => v is Image image && image.Source.Equals(bottomLogoImage)) == null)
            {
              Image evletroTicketingLogoBottom = new Image()
              {
                Margin = EvletroThickness.Thickness(0.0, 16.0, 0.0, 0.0),
                HorizontalOptions = LayoutOptions.Start,
                Source = bottomLogoImage
              };
              _bottomLogoLayout.Children.Add(evletroTicketingLogoBottom);
            }
          }
        }

        // Orders whose SKU starts with "DE-T" do not offer repurchase.
        if (Order.SKU.StartsWith("DE-T"))
        {
          _repurchasebutton.IsVisible = false;
        }

        if (AppConfig.Instance.EvletroTicketingConfig.Enable_TransferableTIckets && Order.Barcode != null &&
            Order.DeviceID != null && !"EMPTY".Equals(Order.DeviceID))
        {
          Order.GetValidity();
        }
      }
    }

    /// <summary>
    /// Called from every Resume, so the barcode visibility follows the ticket's current validity
    /// while the page stays open.
    /// </summary>
    private void UpdateContent()
    {
      if (Order != null)
      {
        _qrcode.IsVisible = Order.GetValidity() == EvletroTicketingPurchasedTicket.TicketValidity.Valid;

        // The release button remains visible only when transferable tickets are enabled, the order
        // has a barcode, and a device ID other than "EMPTY" is set, and the ticket is Valid. Any
        // other case hides it.
        if (!AppConfig.Instance.EvletroTicketingConfig.Enable_TransferableTIckets || Order.Barcode == null ||
            (Order.DeviceID == null || "EMPTY".Equals(Order.DeviceID)
        || Order.GetValidity() != EvletroTicketingPurchasedTicket.TicketValidity.Valid))
        {
          if (_releaseTicketButton != null)
          {
            _releaseTicketButton.IsVisible = false;
          }
        }
      }
    }

    /// <summary>
    /// Expects "name#title#birthdate". Only the name and the birthdate are shown; the title part is
    /// not used here. For example, "Name##&lt;date&gt;" is shown as "Name, " followed by the
    /// birthdate in the UI culture's short date pattern with a four-digit year.
    /// </summary>
    protected void UpdateTicketHolder(string ticketHolderString)
    {
      if (ticketHolderString != null)
      {
        string[] holderParts = ticketHolderString.Split(new char[1] { '#' }, StringSplitOptions.None);
        string holderText = holderParts[0];
        if (holderParts.Length > 2 && !string.IsNullOrEmpty(holderParts[2]))
        {
          var datePattern = ((DateTimeFormatInfo)I18n.CULTURE.DateTimeFormat.Clone()).ShortDatePattern;
          if (!datePattern.Contains("yyyy") && datePattern.Contains("yy"))
          {
            datePattern = datePattern.Replace("yy", "yyyy");
          }

          // The birthdate is parsed with the ticketing system's date-only format and converted
          // from UTC to the system zone before being formatted, in the same way as the validity
          // times.
          var datetimeUtc = DateTime.ParseExact(holderParts[2],
            EvletroTicketingManager.GetTicketingSystemDateFormat(), null);
          var datetime = TimeZoneInfo.ConvertTimeFromUtc(datetimeUtc,
            AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
          holderText = holderText + ", " + datetime.ToString(datePattern);

        }
        var text = I18n.Get("EvletroTicketing_ticketHolder");
        text = text.Replace("{$}", holderText);
        _ticketHolder.Text = text;
      }
    }

    /// <summary>
    /// The saved value comes from the last SetScreenBrightnessToMax, so each Pause restores
    /// whatever brightness was in effect when the page last resumed.
    /// </summary>
    private void ResetScreenBrightness()
    {
      var screenBrightnessTemp = _originalScreenBrightness;
      if (screenBrightnessTemp > -2)
      {
        DependencyService.Get<IDeviceUtil>(DependencyFetchTarget.NewInstance).SetScreenBrightness(screenBrightnessTemp);
      }
    }

    private void SetScreenBrightnessToMax()
    {
      // The current brightness is saved before any change, even when no raise is needed. Values
      // below 1 are raised to 1, so a saved 0.4 is set back to 0.4 on Pause, while a saved 1
      // leaves the brightness unchanged on restore.
      var screenBrightnessTemp = DependencyService.Get<IDeviceUtil>(DependencyFetchTarget.NewInstance).GetScreenBrightness();
      _originalScreenBrightness = screenBrightnessTemp;
      if (screenBrightnessTemp < 1)
      {
        DependencyService.Get<IDeviceUtil>(DependencyFetchTarget.NewInstance).SetScreenBrightness(1);
      }
    }
  }
}
