/*
 * Builds a login form in code with username and password entries, a progress row, an error label,
 * login and cancel buttons, and optional register and forgot-password links, and reports user
 * actions to the host through events. CreatePageLayout must run before OnAppearing, Validate or
 * SetDialogState, because those methods use the controls it assigns to the fields. Tapping login
 * runs Validate, switches to the progress state, and raises OnLoginButtonClicked with the entered
 * credentials. The login button stays disabled until SetDialogState is called with IDLE_STATE.
 * Register, forgot-password and cancel each close the modal page first.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Views;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// A login page that shows a minimal login dialog.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : EvletroAnchorPage
    {
        /// <summary>
        /// SetDialogState accepts these two values; any other value leaves every control unchanged.
        /// </summary>
        public const int IDLE_STATE = 0;
        public const int PROGRESS_STATE = 1;

        /// <summary>
        /// These fields are assigned only in CreatePageLayout and stay null until it runs.
        /// </summary>
        private ScrollView _rootLayout;
        private EvletroEntry _nameEntry;
        private EvletroEntry _passwordEntry;
        private Label _errorLabel;
        private EvletroButton _loginButton;
        private Label _forgotPasswordLabel;
        private Label _registerLabel;
        private StackLayout _progressLayout;

        /// <summary>
        /// Raised by LoginButton_Clicked only after validation passes, carrying the username and
        /// password as entered.
        /// </summary>
        public event EventHandler<LoginEventArgs> OnLoginButtonClicked;
        /// <summary>
        /// Raised only after the modal page has been popped.
        /// </summary>
        public event EventHandler OnRegisterButtonClicked;
        public event EventHandler OnForgotPasswordClicked;

        public bool RememberLoginEnabled { get; set; } = false;

        /// <summary>
        /// Read in OnAppearing, so a change takes effect the next time the page appears.
        /// </summary>
        public bool ForgotPasswordEnabled { get; set; } = false;

        public bool RegisterEnabled { get; set; } = false;

        /// <summary>
        /// A simple LoginPage constructor.
        /// </summary>
        public LoginPage()
        {
            _analyticsPageName = "LoginPage";
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Reapplied on every appearance, so flags set after construction but before the page
            // is shown are honored.
            _forgotPasswordLabel.IsVisible = this.ForgotPasswordEnabled;
            _registerLabel.IsVisible = this.RegisterEnabled;

            _nameEntry.Focus();
        }

        protected override View CreatePageLayout()
        {
            BackgroundColor = Color.White;

            var topMargin = 20d;
            // iOS gets a top margin of 40 instead of 20.
            if (Device.RuntimePlatform == Device.iOS)
            {
                topMargin = 40d;
            }

            var contentLayout = new StackLayout()
            {
                Margin = EvletroThickness.Thickness(10, topMargin)
            };
            
            _nameEntry = new EvletroEntry()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(0, 0, 10, 10),
                Placeholder = I18n.I18n.Get("LoginDialog_Username"),
                PlaceholderColor = Color.Gray,
                TextColor = (Color)Application.Current.Resources["ContentTextColor"],                
                ClearTextIcon = "close",
                Keyboard = Keyboard.Email 
            };
            _nameEntry.SetAutomationProperties("LoginPage.Entry.Name");
            contentLayout.Children.Add(_nameEntry);

            _passwordEntry = new EvletroEntry()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(0, 0, 10, 10),
                Placeholder = I18n.I18n.Get("LoginDialog_Password"),
                PlaceholderColor = Color.Gray,
                IsPassword = true,
                TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                ClearTextIcon = "close",
            };
            _passwordEntry.SetAutomationProperties("LoginPage.Entry.Password");
            contentLayout.Children.Add(_passwordEntry);

            // Hidden until PROGRESS_STATE. The indicator is created already running, so showing or
            // hiding this row is all it takes to start or stop the visible spinner.
            _progressLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false
            };
            _progressLayout.Children.Add(new ActivityIndicator()
            {
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center
            });
            var progressText = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(12, 0, 0, 0),
                Text = I18n.I18n.Get("LoginDialog_Authenticating")
            };
            progressText.SetAutomationProperties("LoginPage.Label.ProgressText");
            _progressLayout.Children.Add(progressText);
            contentLayout.Children.Add(_progressLayout);

            // Starts without text. Validate writes input hints here and SetDialogState writes
            // error messages.
            _errorLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = EvletroThickness.Thickness(12)
            };
            _errorLabel.SetAutomationProperties("LoginPage.Label.Error");
            contentLayout.Children.Add(_errorLabel);
            
            _loginButton = new EvletroButton(I18n.I18n.Get("LoginDialog_Login"))
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black
            };
            _loginButton.SetAutomationProperties("LoginPage.Button.Login", _loginButton.Text);
            _loginButton.Clicked += LoginButton_Clicked;
            contentLayout.Children.Add(_loginButton);

            var cancelButton = new EvletroButton(I18n.I18n.Get("Cancel"))
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black
            };
            cancelButton.SetAutomationProperties("LoginPage.Button.Cancel", cancelButton.Text);
            // Cancel only closes the modal page and raises no event.
            cancelButton.Clicked += async (sender, e) =>
            {
                await Navigation.PopModalAsync();
            };
            contentLayout.Children.Add(cancelButton);

            _registerLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = EvletroThickness.Thickness(0, 12, 0, 12),
                Text = I18n.I18n.Get("LoginDialog_Register")
            };
            _registerLabel.SetAutomationProperties("LoginPage.Label.Register");
            var registerTap = new TapGestureRecognizer();
            registerTap.Tapped += Register_Tapped;
            _registerLabel.GestureRecognizers.Add(registerTap);
            contentLayout.Children.Add(_registerLabel);

            _forgotPasswordLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = EvletroThickness.Thickness(0, 12, 0, 12),
                Text = I18n.I18n.Get("LoginDialog_ForgotPassword")
            };
            _forgotPasswordLabel.SetAutomationProperties("LoginPage.Label.ForgotPassword");
            var forgotPasswordTap = new TapGestureRecognizer();
            forgotPasswordTap.Tapped += ForgotPassword_Tapped;
            _forgotPasswordLabel.GestureRecognizers.Add(forgotPasswordTap);
            contentLayout.Children.Add(_forgotPasswordLabel);
            
            // Wrapping the stack in a ScrollView lets the form scroll when it is taller than the
            // space available.
            _rootLayout = new ScrollView()
            {
                Content = contentLayout
            };

            return _rootLayout;
        }

        private async void ForgotPassword_Tapped(object sender, EventArgs e)
        {
            // The page is popped before the event is raised, so handlers run after the page has
            // closed.
            await Navigation.PopModalAsync();
            OnForgotPasswordClicked?.Invoke(this, e);
        }

        private async void Register_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
            OnRegisterButtonClicked?.Invoke(this, e);
        }

        private void LoginButton_Clicked(object sender, EventArgs args)
        {
            // Validate has already shown the relevant hint when it returns false.
            if (!Validate())
            {
                return;
            }

            // With no subscriber, the method returns below after this call, leaving the page in
            // the progress state with login disabled.
            SetDialogState(PROGRESS_STATE);

            if (OnLoginButtonClicked is null)
            {
                return;
            }
            var eventArgs =
                new LoginEventArgs()
                {
                    Username = _nameEntry.Text,
                    Password = _passwordEntry.Text
                };

            Focus();
            // Raised synchronously. The page stays in the progress state until a handler or other
            // code calls SetDialogState with IDLE_STATE, optionally with an error message.
            OnLoginButtonClicked(this, eventArgs);
        }

        public void SetDialogState(int state)
        {
            // A null message means the idle state hides the error label instead of showing text.
            SetDialogState(state, null);
        }

        public void SetDialogState(int state, string errorMessage)
        {
            // Updates are marshaled to the main thread, so this can be called from code finishing
            // authentication off the UI thread. For example, SetDialogState(IDLE_STATE, "Wrong
            // password") hides the progress row, shows that text and re-enables login, while
            // SetDialogState(IDLE_STATE) hides the error instead.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                if (state == IDLE_STATE)
                {
                    _progressLayout.IsVisible = false;
                    if (errorMessage != null)
                    {
                        _errorLabel.Text = errorMessage;
                        _errorLabel.IsVisible = true;
                    }
                    else
                    {
                        _errorLabel.IsVisible = false;
                    }
                    _loginButton.IsEnabled = true;
                }
                else if (state == (PROGRESS_STATE))
                {
                    _progressLayout.IsVisible = true;
                    _errorLabel.IsVisible = false;
                    _loginButton.IsEnabled = false;
                }
            });
        }

        /// <summary>
        /// Checks the username first and stops at the first empty field. With both fields empty,
        /// only the username hint appears. Only null or exactly empty counts as missing, so a value
        /// of spaces passes. A false result shows a hint in the error label, and a true result
        /// leaves it hidden.
        /// </summary>
        private bool Validate()
        {
            var username = _nameEntry.Text;
            var password = _passwordEntry.Text;

            if (username is null || String.Empty.Equals(username))
            {
                _errorLabel.Text = I18n.I18n.Get("LoginDialog_Hint_EnterUsername");
                _errorLabel.IsVisible = true;
                return false;
            }
            else
            {
                // Hides a hint left from an earlier attempt once the username is filled.
                _errorLabel.IsVisible = false;
            }

            if (password is null || String.Empty.Equals(password))
            {
                _errorLabel.Text = I18n.I18n.Get("LoginDialog_Hint_EnterPassword");
                _errorLabel.IsVisible = true;
                return false;
            }
            else
            {
                _errorLabel.IsVisible = false;
            }

            return true;
        }

        /// <summary>
        /// Payload of OnLoginButtonClicked.
        /// </summary>
        public class LoginEventArgs : EventArgs
        {
            public string Username { get; set; }
            public string Password { get; set; }

            /// <summary>
            /// Nullable and never set by LoginButton_Clicked, so it is null in the arguments this
            /// page raises.
            /// </summary>
            public bool? ShouldRememberLogin { get; set; }
        }
    }
}
