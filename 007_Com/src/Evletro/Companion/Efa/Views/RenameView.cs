/*
 * Shows a rename dialog body for either a favourite ODV or a favourite connection: a read-only
 * preview of the item, a text entry prefilled with its current label, and Cancel and Confirm
 * buttons. Each constructor stores the item and a callback, then InitContent builds the children
 * in the order preview, entry, buttons. Confirm writes the entry text into the item's Label, runs
 * the callback and pops the modal page, while Cancel only pops it. Every branch tests the ODV
 * field first and the connection field second.
 */
using System;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Point;
using Com.Evletro.Companion.ViewModels.Point;
using Com.Evletro.Companion.ViewModels.Trips;
using Evletro.Companion.Efa.Views.Trips;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views
{
    public class RenameView : StackLayout
    {
        /// <summary>
        /// After construction at most one of _favouriteOdv and _favouriteConnection is non-null,
        /// and both stay null when the constructor received null.
        /// </summary>
        private FavouriteOdv _favouriteOdv;
        private FavouriteConnection _favouriteConnection;
        private EvletroEntry _entry;

        /// <summary>
        /// Invoked only after the new label has been assigned, so the callback already sees the
        /// updated name.
        /// </summary>
        private Action _renameAction;

        public RenameView(FavouriteOdv favouriteOdv, Action renameAction)
        {
            // A null item returns before InitContent, leaving the layout empty and _entry unset,
            // so FocusEntry then does nothing.
            if (favouriteOdv == null)
            {
                return;
            }
            _favouriteOdv = favouriteOdv;
            _renameAction = renameAction;

            InitContent();
        }

        public RenameView(FavouriteConnection favouriteConnection, Action renameAction)
        {
            if (favouriteConnection == null)
            {
                return;
            }

            _favouriteConnection = favouriteConnection;
            _renameAction = renameAction;
            BackgroundColor = Color.White;

            InitContent();
        }

        void InitContent()
        {
            if (_favouriteOdv != null)
            {
                Children.Add(GetOdvView());
            }
            else if (_favouriteConnection != null)
            {
                Children.Add(GetConnectionView());
            }

            // InitEntry creates the entry object, so it has to run before _entry is added to
            // Children below.
            InitEntry();
            View buttons = GetButtons();

            Children.Add(_entry);
            Children.Add(buttons);

        }

        View GetButtons()
        {
            EvletroButton cancelButton = new EvletroButton(I18n.Get("Cancel"));

            cancelButton.Clicked += CancelButton_Clicked;
            EvletroButton confirmButton = new EvletroButton(I18n.Get("Confirm"));
            confirmButton.Clicked += ConfirmButton_Clicked;

            Grid buttonsLayout = new Grid();
            buttonsLayout.ColumnDefinitions.Add(new ColumnDefinition()
            { Width = GridLength.Star });
            buttonsLayout.ColumnDefinitions.Add(new ColumnDefinition()
            { Width = GridLength.Star });

            // The two equal star columns split the width evenly, with Cancel in column 0 on the
            // left and Confirm in column 1 on the right.
            buttonsLayout.Children.Add(cancelButton, 0, 0);
            buttonsLayout.Children.Add(confirmButton, 1, 0);

            return buttonsLayout;
        }

        void InitEntry()
        {
            _entry = new EvletroEntry()
            {
                TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                PlaceholderColor = Color.DarkGray,
                ClearTextIcon = "close"
            };

            if (_favouriteOdv != null)
            {
                // A null or empty label leaves Text unset, so the placeholder shows instead.
                if (!String.IsNullOrEmpty(_favouriteOdv.Label))
                {
                    _entry.Text = _favouriteOdv.Label;
                }
                _entry.Placeholder = I18n.Get("RenameView_OdvEntry_Placeholder");
            }
            else if (_favouriteConnection != null)
            {
                if (!String.IsNullOrEmpty(_favouriteConnection.Label))
                {
                    _entry.Text = _favouriteConnection.Label;
                }
                _entry.Placeholder = I18n.Get("RenameView_ConnectionEntry_Placeholder");
            }
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            if (_favouriteOdv != null)
            {
                // Whatever the field holds is stored without trimming or validation, so a cleared
                // field replaces the old label with no text.
                _favouriteOdv.Label = _entry.Text;
                _renameAction();
                _entry.Unfocus();
                await Navigation.PopModalAsync();
            }
            else if (_favouriteConnection != null)
            {
                _favouriteConnection.Label = _entry.Text;
                _renameAction();
                _entry.Unfocus();
                await Navigation.PopModalAsync();
            }
        }

        View GetConnectionView()
        {
            // The preview hides the favourite icon, so only the connection itself is shown above
            // the entry.
            FavouriteConnectionViewModel vm = new FavouriteConnectionViewModel(_favouriteConnection, null)
            {
                IsFavouriteIconVisible = false
            };

            FavouriteConnectionView favouriteConnectionView = new FavouriteConnectionView()
            {
                BindingContext = vm
            };

            return favouriteConnectionView;
        }

        View GetOdvView()
        {
            // The view model comes from CreateInstance, and the favourite is assigned as its Odv
            // only afterwards.
            OdvViewModel odvViewModel = OdvViewModel.CreateInstance();
            odvViewModel.Odv = _favouriteOdv;

            OdvView odvView = new OdvView()
            {
                BindingContext = odvViewModel
            };

            return odvView;
        }

        /// <summary>
        /// Moves focus to the entry, and does nothing when the constructor returned early on a null
        /// item.
        /// </summary>
        public void FocusEntry()
        {
            if (_entry != null)
            {
                _entry.Focus();
            }
        }
    }
}
