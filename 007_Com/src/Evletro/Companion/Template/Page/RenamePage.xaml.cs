/*
 * Shows a white rename screen for either a favourite ODV or a favourite connection, each
 * constructor storing one of them along with the action to run after renaming. Init applies the
 * configured text direction, loads the XAML and then replaces Content with an empty padded grid.
 * The RenameView itself is added only in OnAppearing, which builds it for whichever favourite is
 * set and focuses its entry.
 */
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Evletro.Companion.Efa.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evletro.Companion.Template.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenamePage : ContentPage
    {
        private FavouriteOdv _favouriteOdv;
        private FavouriteConnection _favouriteConnection;
        private Action _renameAction;
        private Grid _rootGrid;

        public RenamePage(FavouriteOdv favouriteOdv, Action renameAction)
        {
            _favouriteOdv = favouriteOdv;
            _renameAction = renameAction;
            Init();
        }

        public RenamePage(FavouriteConnection favouriteConnection, Action renameAction)
        {
            _favouriteConnection = favouriteConnection;
            _renameAction = renameAction;
            Init();
        }

        private void Init()
        {
            this.FlowDirection = (AppConfig.Instance.Layout_RTL) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
            BackgroundColor = Color.White;
            InitLayout();
        }

        protected void InitLayout()
        {
            _rootGrid = new Grid
            {
                Padding = new Thickness(16, 32, 16, 16),
            };

            // Replaces any Content the XAML set with the padded grid.
            Content = _rootGrid;
        }

        protected override void OnAppearing()
        {
            // If neither favourite is set, no view is added.
            if (_favouriteOdv != null)
            {
                var view = new RenameView(_favouriteOdv, _renameAction);
                _rootGrid.Children.Add(view);
                view.FocusEntry();
            }
            else if (_favouriteConnection != null)
            {
                var view = new RenameView(_favouriteConnection, _renameAction);
                _rootGrid.Children.Add(view);
                view.FocusEntry();
            }
        }

    }
}
