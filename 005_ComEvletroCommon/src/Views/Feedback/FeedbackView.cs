/*
 * Builds a scrolling feedback form and turns what the user enters into an email sent through a
 * platform email service. The constructor loads a feedback configuration, then InitContent stacks
 * the rows: an optional category picker, message, email, phone, location switch, device-info
 * switch, response switch, an images row and the send button. Each row is wrapped by
 * AddIconToView, which puts an icon in front of it. The controls are kept in fields so that
 * GenerateEmailContent and GetEmailRecipients can read them when the button is clicked. The send
 * button is enabled only while the email field holds a valid address. Attached images come from a
 * shared GlobalDataManager list, which the host clears through DeleteImageAdministrationFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Feedback;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Feedback
{
    /// <summary>
    /// Feedback form view; raise FeedbackSendTriggered after the email has been handed to the
    /// platform.
    /// </summary>
    public class FeedbackView : ContentView
    {
        /// <summary>
        /// Page type opened by the "add images" row. Host apps set it. It must derive from
        /// EvletroContentPage and have a parameterless constructor, or the cast in the tap handler
        /// throws. While it is null, the row does nothing when tapped.
        /// </summary>
        public static Type TEMPLATE_TYPE_IMAGEADMINISTRATIONPAGE;

        EvletroButton _sendButton;
        FeedbackCategoryView _feedbackCategoryView;
        EvletroEditorWithoutUnderline _feedbackEditor, _emailEntry;
        FeedbackConfig _feedbackConfig;
        EvletroEditorWithoutUnderline _phoneNumberEntry;
        Switch _currentLocationSwitch, _additionalInfoSwitch, _responseSwitch;
        EvletroLocationManager _locationManager;
        Label _noValidEmail;

        /// <summary>
        /// Position added to the email. It is set from a cached fix or the acquired callback, and
        /// cleared when the location switch is turned off; the position section is written only
        /// while it is non-null.
        /// </summary>
        EvletroPosition _currentEvletroPosition { get; set; } = null;

        /// <summary>
        /// Raised after SendEmail has been called, not when no email account is available.
        /// </summary>
        public event EventHandler FeedbackSendTriggered;

        public FeedbackView()
        {
            // The configuration must be loaded before InitContent, because GetCategoryView and
            // GetEmailRecipients both depend on _feedbackConfig.
            LoadFeedbackConfig();

            InitContent();
        }

        /// <summary>
        /// Row order here is the on-screen order. The send button is built last, which is fine,
        /// since the email TextChanged handler only reads _sendButton on later edits, after
        /// construction has finished.
        /// </summary>
        void InitContent()
        {
            ScrollView contentScrollView = new ScrollView();
            StackLayout contentStackLayout = new StackLayout
            {
                Padding = new Thickness(16, 0)
            };

            // Null when no feedback configuration exists, so the form then has no category row.
            View categoryView = GetCategoryView();
            if (categoryView != null)
                contentStackLayout.Children.Add(categoryView);
            contentStackLayout.Children.Add(GetEditorView());
            contentStackLayout.Children.Add(GetEmailEntryView());
            contentStackLayout.Children.Add(GetTelNumberEntryView());
            contentStackLayout.Children.Add(GetCurrenLocationView());
            contentStackLayout.Children.Add(GetAddidtionalInfoView());
            contentStackLayout.Children.Add(GetResponseView());
            
            contentStackLayout.Children.Add(GetGalleryView());
            contentStackLayout.Children.Add(GetSendButtonView());

            contentScrollView.Content = contentStackLayout;

            Content = contentScrollView;
        }

        /// <summary>
        /// Prefers the configuration returned by FeedbackConfig.Load and falls back to the app-wide
        /// one; both can be null, which removes the category row and leaves no recipients.
        /// </summary>
        void LoadFeedbackConfig()
        {
            _feedbackConfig = FeedbackConfig.Load();

            if (_feedbackConfig == null)
            {
                _feedbackConfig = AppConfig.Instance.FeedbackConfig;
            }
        }

        View GetCategoryView()
        {
            if (_feedbackConfig == null)
                return null;

            // Kept in a field because GenerateEmailContent and GetEmailRecipients read its
            // SelectedValue at send time.
            _feedbackCategoryView = new FeedbackCategoryView(_feedbackConfig.CategoriesAsList);
            
            return AddIconToView(_feedbackCategoryView, "feedback_category");
        }

        View GetEditorView()
        {
            _feedbackEditor = new EvletroEditorWithoutUnderline
            {
                AutoSize = EditorAutoSizeOption.TextChanges,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                FontSize = 14,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),
                Placeholder = I18n.I18n.Get("Feedback_Editor_Placeholder")
            };

            Frame editorFrame = new Frame
            {
                Content = _feedbackEditor,
                Margin = EvletroThickness.Thickness(0, 8, 0, 8),
                Padding = new Thickness(0, 4, 0, 4),
                BorderColor = Color.LightGray,
                HasShadow = false,
                CornerRadius = 8f
            };

            return AddIconToView(editorFrame, "feedback_text");
        }

        View GetEmailEntryView()
        {
            StackLayout emailEntryLayout = new StackLayout();

            _emailEntry = new EvletroEditorWithoutUnderline
            {
                FontSize = 14,
                Keyboard = Keyboard.Email,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                Placeholder = I18n.I18n.Get("Feedback_Email_Placeholder"),
                PlaceholderColor = Color.FromHex("#999999"),
                Margin = EvletroThickness.Thickness(8, 0, 0, 0)
            };

            // Validation drives the send button: any edit re-checks the trimmed text, so clearing
            // the field disables sending again.
            _emailEntry.TextChanged += (s, e) =>
            {
                bool validEmail = IsValidEmail(e.NewTextValue.Trim());
                _sendButton.IsEnabled = validEmail;
                
                // An empty field hides the error label so the form does not open or reset showing
                // an error, although the button stays disabled.
                if(string.IsNullOrEmpty(e.NewTextValue))
                {
                    _noValidEmail.IsVisible = false;
                    return;
                }

                _noValidEmail.IsVisible = !validEmail;
            };

            Frame emailEntryFrame = new Frame
            {
                Content = _emailEntry,
                Margin = EvletroThickness.Thickness(0, 8, 0, 8),
                Padding = new Thickness(0, 0, 0, 0),
                BorderColor = Color.LightGray,
                HasShadow = false,
                CornerRadius = 8f
            };

            _noValidEmail = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = I18n.I18n.Get("Feedback_NoValidEmail"),
                TextColor = Color.Red,
                IsVisible = false,
                Margin = EvletroThickness.Thickness(40, 0, 0, 8)
            };

            emailEntryLayout.Children.Add(AddIconToView(emailEntryFrame, "feedback_mail"));
            emailEntryLayout.Children.Add(_noValidEmail);
            
            return emailEntryLayout;
        }

        View GetTelNumberEntryView()
        {
            _phoneNumberEntry = new EvletroEditorWithoutUnderline()
            {
                FontSize = 14,
                Keyboard = Keyboard.Telephone,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                Placeholder = I18n.I18n.Get("Feedback_TelNumber_Placeholder"),
                PlaceholderColor = Color.FromHex("#999999"),
                Margin = EvletroThickness.Thickness(8, 0, 0, 0)
            };

            Frame phoneNumberFrame = new Frame
            {
                Content = _phoneNumberEntry,
                Margin = EvletroThickness.Thickness(0, 8, 0, 8),
                Padding = new Thickness(0, 0, 0, 0),
                BorderColor = Color.LightGray,
                HasShadow = false,
                CornerRadius = 8f
            };

            return AddIconToView(phoneNumberFrame, "feedback_phone");
        }

        View GetCurrenLocationView()
        {
            // Starts off, so no location is attached unless the user asks for one.
            _currentLocationSwitch = new Switch()
            {
                IsToggled = false
            };

            // Turning on either reuses a fresh fix or requests a new one. Turning off clears the
            // position and stops the manager, which also happens when the progress view is
            // cancelled or an error flips the switch back.
            _currentLocationSwitch.Toggled += (s, e) =>
            {
                if(e.Value == true)
                {
                    // A fix no older than 30 seconds is used directly, with no progress view and
                    // no new request.
                    if(EvletroLocationManager.HasPositionNotOlderThanSeconds(30))
                    {
                        _currentEvletroPosition = EvletroLocationManager.LastDeterminedPosition;
                        return;
                    }
                    
                    if(_locationManager == null)
                    {
                        // Created lazily on the first request and reused for later toggles.
                        _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
                    }
                    
                    // Detaching before attaching leaves exactly one subscription per handler, even
                    // though the switch can be toggled on many times with the same manager.
                    _locationManager.OnPositionError -= LocationManager_OnPositionError;
                    _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;

                    _locationManager.OnPositionError += LocationManager_OnPositionError;
                    _locationManager.OnPositionAquired += LocationManager_OnPositionAquired;

                    // Cancelling the progress view turns the switch off, which runs the off branch
                    // below and stops tracking.
                    ShowPleaseWait(obj =>
                    {
                        _currentLocationSwitch.IsToggled = false;
                    });
                    
                    _locationManager.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(10));
                    return;
                }

                _currentEvletroPosition = null;

                if(_locationManager != null)
                {
                    _locationManager.OnPositionError -= LocationManager_OnPositionError;
                    _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;

                    _locationManager.StopLocationTracking();
                }
            };

            return GetWrappedSwitchView(_currentLocationSwitch, "feedback_current_position", I18n.I18n.Get("Feedback_CurrentLocation"));
        }

        /// <summary>
        /// Stores the acquired fix for the email and dismisses the progress view opened when the
        /// switch was turned on.
        /// </summary>
        void LocationManager_OnPositionAquired(object sender, EvletroPosition e)
        {
            _currentEvletroPosition = e;
            HidePleaseWait();
        }

        /// <summary>
        /// Any failure resets the switch on the main thread. That runs the off branch, which
        /// unsubscribes and stops tracking, and the progress view is then hidden.
        /// </summary>
        void LocationManager_OnPositionError(object sender, LocationManagerArgs e)
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                _currentLocationSwitch.IsToggled = false;                
            });

            HidePleaseWait();

            // Disabled location, in the app or in the system, gets an explanation and possibly a
            // settings shortcut; every other error gets a generic alert.
            if(e.LocationErrorType == LocationErrorType.LocationDisabledInApp || e.LocationErrorType == LocationErrorType.LocationDisabledInSystem)
            {
                HandleGPSDisabled(e.LocationErrorType);
                return;
            }
            
            HandleGPSPositionError();
        }
        
        /// <summary>
        /// Shows the generic position-error alert; it is marshalled to the main thread because
        /// location callbacks may arrive on another thread.
        /// </summary>
        void HandleGPSPositionError()
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("Feedback_GPSPositionError"), I18n.I18n.Get("Confirm"));
            });
        }

        View GetAddidtionalInfoView()
        {
            // Off by default; when on, device details and the app version are appended to the
            // email.
            _additionalInfoSwitch = new Switch()
            {
                IsToggled = false
            };

            return GetWrappedSwitchView(_additionalInfoSwitch, "feedback_mobilesetting", I18n.I18n.Get("Feedback_AdditionalInfo"));
        }

        View GetResponseView()
        {
            // On by default, and unlike the other switches its state is always written to the
            // email, as desired or not desired.
            _responseSwitch = new Switch()
            {
                IsToggled = true
            };

            return GetWrappedSwitchView(_responseSwitch, "feedback_chat", I18n.I18n.Get("Feedback_Response"));
        }

        /// <summary>
        /// Row that opens the image management page. The chevron direction follows the app's
        /// right-to-left layout setting.
        /// </summary>
        View GetGalleryView()
        {
            Grid galleryLayout = new Grid
            {
                Padding = new Thickness(0, 12),
            };
            galleryLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            galleryLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            galleryLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


            Label galleryLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = I18n.I18n.Get("Feedback_AddImages")
            };

            Image rightChevron = new Image
            {
                Source = ImageHelper.GetImageSource(AppConfig.Instance.Layout_RTL ? "arrow_left" : "arrow_right", true),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Each tap creates a new instance of the configured page type through its
                // parameterless constructor and pushes it.
                if (TEMPLATE_TYPE_IMAGEADMINISTRATIONPAGE != null)
                {
                    NavigationManager.Instance.PushAsync((EvletroContentPage)Activator.CreateInstance(TEMPLATE_TYPE_IMAGEADMINISTRATIONPAGE), false, false);
                }
            };

            galleryLayout.GestureRecognizers.Add(tapGestureRecognizer);

            galleryLayout.Children.Add(galleryLabel, 0, 0);
            galleryLayout.Children.Add(rightChevron, 1, 0);
            
            return AddIconToView(galleryLayout, "feedback_gallery");
        }

        View GetSendButtonView()
        {         
            _sendButton = new EvletroButton(I18n.I18n.Get("Feedback_Send"))
            {
                FillColor = (Color)Application.Current.Resources["PrimaryColor"],
                BorderColor = Color.Transparent,
                TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                BorderRadius = 5,
                Margin = EvletroThickness.Thickness(0, 16, 0, 16),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                IsTextToUpper = false
            };

            _sendButton.Clicked += (s, e) =>
            {
                // Without a usable email account nothing is built or sent, and only an information
                // alert is shown.
                if (DependencyService.Get<IIntentUtil>().CanSendEmail())
                {
                    string emailContent = GenerateEmailContent();

                    // Stays null when no images are stored, so SendEmail gets null rather than an
                    // empty list.
                    List<string> attachements = null;

                    if (GlobalDataManager.Instance.HasGlobalValue(Keys.ImageAdministrationFile))
                    {
                        attachements = new List<string>();
                        // Only the full image paths are attached; preview paths are not sent.
                        foreach (ImageAdministrationFile imageAdministrationFile in (List<ImageAdministrationFile>)GlobalDataManager.Instance.GetGlobalValue(Keys.ImageAdministrationFile))
                        {
                            attachements.Add(imageAdministrationFile.Path);
                        }
                    }

                    string[] recipients = GetEmailRecipients();

                    // The subject is the localized app name followed by " Feedback"; recipients
                    // may be null if nothing is configured.
                    DependencyService.Get<IIntentUtil>().SendEmail(recipients, I18n.I18n.Get("app_name") + " Feedback", emailContent, attachements);

                    FeedbackSendTriggered?.Invoke(this, EventArgs.Empty);
                    return;
                }

                Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("Feedback_EmailNotConfigured"), I18n.I18n.Get("Ok"));
            };

            return _sendButton;
        }

        /// <summary>
        /// Two-column row: the label fills the remaining width and the switch takes only its
        /// natural size, then the icon column is added in front.
        /// </summary>
        View GetWrappedSwitchView(Switch accordingSwitch, string iconName, string text)
        {
            Grid wrapperGrid = new Grid
            {
                Padding = new Thickness(0, 12),
            };
            wrapperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            wrapperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            wrapperGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            
            Label label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = text
            };

            wrapperGrid.Children.Add(label, 0, 0);
            wrapperGrid.Children.Add(accordingSwitch, 1, 0);

            return AddIconToView(wrapperGrid, iconName);
        }

        /// <summary>
        /// Puts a 20x20 icon in an auto-width first column and the given view in a star column, so
        /// all rows line up their content behind the icons.
        /// </summary>
        View AddIconToView(View view, string iconName)
        {
            Grid wrapperGrid = new Grid();
            wrapperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            wrapperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            wrapperGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Image icon = new Image
            {
                Source = ImageHelper.GetImageSource(iconName, true),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 12, 0),
            };
            
            wrapperGrid.Children.Add(icon, 0, 0);
            wrapperGrid.Children.Add(view, 1, 0);
            
            return wrapperGrid;
        }

        /// <summary>
        /// Called by the host to clean up after sending. It deletes every stored image with its
        /// preview, then removes the shared list so the next email carries no attachments.
        /// </summary>
        public void DeleteImageAdministrationFiles()
        {
            if (GlobalDataManager.Instance.HasGlobalValue(Keys.ImageAdministrationFile))
            {
                foreach (ImageAdministrationFile imageAdministrationFile in (List<ImageAdministrationFile>)GlobalDataManager.Instance.GetGlobalValue(Keys.ImageAdministrationFile))
                {
                    DeleteAdministrationFile(imageAdministrationFile);
                }

                GlobalDataManager.Instance.RemoveGlobalValue(Keys.ImageAdministrationFile);
            }
        }

        /// <summary>
        /// Deletes one image and its preview, logging the file count of the folder before and
        /// after. A deletion error is logged and swallowed, so the loop in
        /// DeleteImageAdministrationFiles moves on to the next file.
        /// </summary>
        void DeleteAdministrationFile(ImageAdministrationFile file)
        {
            string dirname = Path.GetDirectoryName(file.Path);
            EvletroLogger.v("ImageAdministration files in directory before deleting" + dirname + " :" + Directory.GetFiles(dirname).Length);

            try
            {
                File.Delete(file.Path);
                File.Delete(file.PreviewPath);
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error while deleting file: " + file + "  Exception: " + e);
            }
            
            EvletroLogger.v("ImageAdministration files in directory after deleting" + dirname + " :" + Directory.GetFiles(dirname).Length);
        }

        /// <summary>
        /// Sections are written in a fixed order: category, contact details, message, position,
        /// response wish, then device and app info. Each is opened with GenerateSeparator and
        /// skipped when it has no data, except the response section.
        /// </summary>
        string GenerateEmailContent()
        {
            StringBuilder bodyBuilder = new StringBuilder();

            if (_feedbackCategoryView != null)
            {
                bodyBuilder.Append(GenerateSeparator(I18n.I18n.Get("Feedback_Category")));
                bodyBuilder.Append(_feedbackCategoryView.SelectedValue + "\n");
            }

            // The contact heading appears once if either the email or the phone is filled, and
            // then each filled field gets its own line.
            if (HasEmailAdressInformation() || HasPhoneNumberInformation())
            {
                bodyBuilder.Append(GenerateSeparator(I18n.I18n.Get("Feedback_EmailContent_ContactInfo")));

                if (HasEmailAdressInformation())
                {
                    // Trimmed to match the value that IsValidEmail checked; the phone number is
                    // written as typed.
                    bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_Email") + ": " + _emailEntry.Text.Trim() + "\n");
                }

                if (HasPhoneNumberInformation())
                {
                    bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_Phonennumber") + ": " + _phoneNumberEntry.Text + "\n");
                }
            }

            if(_feedbackEditor != null && !string.IsNullOrEmpty(_feedbackEditor.Text))
            {
                bodyBuilder.Append(GenerateSeparator(I18n.I18n.Get("Feedback_EmailContent_Message")));
                bodyBuilder.Append(_feedbackEditor.Text + "\n");
            }
            
            if (_currentEvletroPosition != null)
            {
                bodyBuilder.Append(GenerateSeparator(I18n.I18n.Get("Feedback_EmailContent_Position")));
                bodyBuilder.Append(_currentEvletroPosition.ToString() + "\n");

                // Coordinates are formatted with the current culture, so a comma decimal separator
                // is replaced; for example 48,137 becomes 48.137, which keeps the comma between
                // latitude and longitude in the map link unambiguous.
                string longitude = _currentEvletroPosition.Longitude.ToString().Replace(',', '.');
                string latitude = _currentEvletroPosition.Latitude.ToString().Replace(',', '.');

                // Adds a map search link for the position, built from latitude then longitude.
                string googleMapsUri = $"https://www.google.com/maps?q={latitude},{longitude}";
                bodyBuilder.Append(googleMapsUri + "\n");
            }

            if(_responseSwitch != null)
            {
                bodyBuilder.Append(GenerateSeparator(I18n.I18n.Get("Feedback_Response")));

                if (_responseSwitch.IsToggled)
                {
                    bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_ResponeDesired"));
                }
                else
                {
                    bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_ResponeNotDesired"));
                }
                bodyBuilder.Append("\n");
            }
            
            // Device fields come from Xamarin.Essentials DeviceInfo, each on its own labelled
            // line, followed by a separate app version section.
            if (_additionalInfoSwitch != null && _additionalInfoSwitch.IsToggled)
            {
                bodyBuilder.Append(GenerateSeparator(I18n.I18n.Get("Feedback_EmailContent_DeviceInfo")));                
                bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_Model") + ": " + DeviceInfo.Model + "\n");
                bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_DeviceType") + ": " + DeviceInfo.DeviceType + "\n");
                bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_Manufacturer") + ": " + DeviceInfo.Manufacturer + "\n");
                bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_Platform") + ": " + DeviceInfo.Platform + "\n");
                bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_Version") + ": " + DeviceInfo.VersionString + "\n");
                bodyBuilder.Append(I18n.I18n.Get("Feedback_EmailContent_Idiom") + ": " + DeviceInfo.Idiom + "\n");                
                bodyBuilder.Append(GenerateSeparator(I18n.I18n.Get("Feedback_EmailContent_Appversion")));                
                bodyBuilder.Append(GetAppVersion());
            }

            return bodyBuilder.ToString();
        }

        string GetAppVersion()
        {
            // Asks the dependency service for a new platform instance on each call and returns its
            // version name.
            return DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.NewInstance).VersionName;
        }

        /// <summary>
        /// Wraps a heading in dashes, e.g. "Message" gives a newline, "-------- Message--------"
        /// and another newline.
        /// </summary>
        string GenerateSeparator(string input)
        {
            return "\n-------- " + input + "--------\n";
        }
        
        bool HasEmailAdressInformation()
        {
            return _emailEntry != null && !string.IsNullOrEmpty(_emailEntry.Text);
        }

        bool HasPhoneNumberInformation()
        {
            return _phoneNumberEntry != null && !string.IsNullOrEmpty(_phoneNumberEntry.Text);
        }

        /// <summary>
        /// Recipient choice: the address mapped to the selected category if there is one, otherwise
        /// the configured default list, otherwise null. For example, if the selected category maps
        /// to one address, only that address receives the email.
        /// </summary>
        string[] GetEmailRecipients()
        {
            if (_feedbackConfig == null)
                return null;

            if (_feedbackCategoryView != null && _feedbackConfig.Categories.ContainsKey(_feedbackCategoryView.SelectedValue) && _feedbackConfig.Categories[_feedbackCategoryView.SelectedValue] != null)
            {
                // A category maps to a single address, so the result is a one-element array.
                return new List<string>() { _feedbackConfig.Categories[_feedbackCategoryView.SelectedValue] }.ToArray();
            }

            if(_feedbackConfig.DefaultRecipients != null && _feedbackConfig.DefaultRecipients.Count > 0)
            {                
                return _feedbackConfig.DefaultRecipients.ToArray();
            }

            return null;
        }

        bool IsValidEmail(string email)
        {
            try
            {
                MailAddress addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// On Android the alert offers a settings shortcut: app permission settings when location
        /// is blocked for the app, system location settings when it is off in the system. Other
        /// platforms only show an information alert.
        /// </summary>
        void HandleGPSDisabled(LocationErrorType locationErrorType)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    bool goToSettings = await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get(locationErrorType == LocationErrorType.LocationDisabledInApp ? "Error_CurrentPosition_AppPermission" : "Error_CurrentPosition_Disabled"), I18n.I18n.Get("SwitchToGPSSettings"), I18n.I18n.Get("SwitchToGPSSettingsConfirm"));

                    if (goToSettings)
                    {
                        if (locationErrorType == LocationErrorType.LocationDisabledInApp)
                        {
                            DependencyService.Get<IPermissionManager>().OpenPermissionSettings();
                        }
                        else
                        {
                            DependencyService.Get<IOpenGPSSettings>().OpenGPSSettings();
                        }
                    }
                });
            }
            else
            {
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("Error_CurrentPosition_Disabled"), I18n.I18n.Get("Ok"));
                });
            }
        }

        /// <summary>
        /// Virtual so a subclass can replace the MessagingCenter based progress view.
        /// </summary>
        public virtual void HidePleaseWait()
        {
            MessagingCenter.Send<object>(this, "HideProgressView");
        }

        public virtual void ShowPleaseWait(ProgressViewCancelledHandler onCancel = null)
        {
            // The cancel handler is sent before the show message so that the progress view already
            // has it when it appears; a null handler is passed on as it is.
            MessagingCenter.Send<object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel", onCancel);
            MessagingCenter.Send<object>(this, "ShowProgressView");
        }
    }
}
