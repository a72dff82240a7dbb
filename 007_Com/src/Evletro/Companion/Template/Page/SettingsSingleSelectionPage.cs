/*
 * Keeps a settings key, an Odv selection list and a search-bar flag, and lays out an empty
 * StackLayout.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
    public class SettingsSingleSelectionPage : EvletroAnchorPage
    {

        private string key;
        private List<Com.Evletro.Common.Efa.Basic.Odv> _selectionList;
        private bool _showSearchBar;

        /// <summary>
        /// showSearchBar defaults to true when omitted.
        /// </summary>
        public SettingsSingleSelectionPage(string key, List<Com.Evletro.Common.Efa.Basic.Odv> selectionList, bool showSearchBar = true)
        {
            this.key = key;
            this._selectionList = selectionList;
            this._showSearchBar = showSearchBar;
        }

        protected override View CreatePageLayout()
        {
            return new StackLayout();
        }
    }
}
