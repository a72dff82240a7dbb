/*
 * Shows a bar of actions for an Odv. Each requested option type becomes an OdvOptionViewItem; at
 * most three are laid out side by side with one-unit separators, and any further items are
 * collected behind a more button that opens an action sheet. The constructor order matters: items
 * are built first, InitLayout then creates column definitions from the item count, and SetContent
 * fills exactly those columns. Each item is built with a command that raises OdvOptionViewClicked
 * with its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Commands;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class OdvOptionView : Grid
    {
        /// <summary>
        /// The type built by CreateInstance. It must have a public constructor taking the type list
        /// and the Odv, or Activator throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(OdvOptionView);
        /// <summary>
        /// Items beyond this count are moved into the more action sheet instead of getting their
        /// own column.
        /// </summary>
        private const int MAX_NUMBER_OF_ENTRIES = 3;

        private List<OdvOptionViewType> _types;
        private List<OdvOptionViewItem> _items;
        /// <summary>
        /// Holds the items not shown inline, in their original order. SetContent fills it, and the
        /// more-button handler reads it.
        /// </summary>
        private List<OdvOptionViewItem> _moreItems;

        public enum OdvOptionViewType
        {
            FromHere,
            ToHere,
            Via,
            Departures,
            TimeTable,
            OpArea
        }

        /// <summary>
        /// Raised with the option type when an item's command runs. Subscribers added after
        /// construction are still reached, because the event is read at the moment the command
        /// fires.
        /// </summary>
        public event EventHandler<OdvOptionViewType> OdvOptionViewClicked;

        public static OdvOptionView CreateInstance(List<OdvOptionViewType> types, Odv odv)
        {
            return (OdvOptionView)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { types, odv })!;
        }

        public OdvOptionView(List<OdvOptionViewType> types, Odv odv)
        {
            _types = types;
            _items = ConvertOdvOptionTypesToItems(types, odv);
            _moreItems = new List<OdvOptionViewItem>();

            InitLayout();
            SetContent();
        }

        /// <summary>
        /// Returns an empty list for null types. Trip options are dropped when no sidebar entry has
        /// the TRIPS key, so the result can be shorter than the input, and the inline/more split is
        /// decided on this filtered list.
        /// </summary>
        private List<OdvOptionViewItem> ConvertOdvOptionTypesToItems(List<OdvOptionViewType> types, Odv odv)
        {
            if (types == null)
            {
                return new List<OdvOptionViewItem>();
            }

            List<OdvOptionViewItem> oItems = new List<OdvOptionViewItem>();
            OdvOptionViewItem oItem = null;
            for (int i = 0; i < types.Count; ++i)
            {
                bool hasCommand = false;
                var type = types[i];
                // Because type is declared inside the loop, each lambda captures its own option
                // type rather than the last one.
                var optionOdvCommand = new Command((obj) => OdvOptionViewClicked?.Invoke(this, type));
                if (type.Equals(OdvOptionViewType.Departures))
                {
                    oItem = OdvOptionViewItem.CreateInstance("departures", optionOdvCommand, new OdvOptionDepartureCommand(odv));
                }
                else if (type.Equals(OdvOptionViewType.FromHere))
                {
                    // FromHere is offered only when trips appear in the sidebar menu; otherwise
                    // the continue below skips the Add.
                    foreach (AppConfig.SidebarMenuEntry oEntry in AppConfig.Instance.SidebarMenu_Entries)
                    {
                        if (oEntry.Key.Equals(AppConfig.SidebarMenuEntry.TRIPS))
                        {
                            oItem = OdvOptionViewItem.CreateInstance("from", optionOdvCommand, new OdvOptionFromCommand(odv));
                            hasCommand = true;
                            break;
                        }
                    }
                    if (!hasCommand)
                    {
                        continue;
                    }
                }
                else if (type.Equals(OdvOptionViewType.ToHere))
                {
                    foreach (AppConfig.SidebarMenuEntry oEntry in AppConfig.Instance.SidebarMenu_Entries)
                    {
                        if (oEntry.Key.Equals(AppConfig.SidebarMenuEntry.TRIPS))
                        {
                            oItem = OdvOptionViewItem.CreateInstance("to", optionOdvCommand, new OdvOptionToCommand(odv));
                            hasCommand = true;
                            break;
                        }
                    }
                    if (!hasCommand)
                    {
                        continue;
                    }
                }
                else if (type.Equals(OdvOptionViewType.Via))
                {
                    foreach (AppConfig.SidebarMenuEntry oEntry in AppConfig.Instance.SidebarMenu_Entries)
                    {
                        if (oEntry.Key.Equals(AppConfig.SidebarMenuEntry.TRIPS))
                        {
                            oItem = OdvOptionViewItem.CreateInstance("via", optionOdvCommand, new OdvOptionViaCommand(odv));
                            hasCommand = true;
                            break;
                        }
                    }
                    if (!hasCommand)
                    {
                        continue;
                    }
                }
                else if (type.Equals(OdvOptionViewType.OpArea))
                {
                    // The 'opArea' tag is what SetMoreGestureRecognizer recognises and toggles
                    // when this item is chosen from the action sheet.
                    oItem = OdvOptionViewItem.CreateInstance("opArea",
                        // sends info to update last used
                        new Command((obj) => ProfileManager.Instance.UpdateLastOdv(odv)),
                        // fire the action
                        optionOdvCommand);
                }
                else if (type.Equals(OdvOptionViewType.TimeTable))
                {
                    // TimeTable carries only the event command, so what it does depends entirely
                    // on the OdvOptionViewClicked subscribers.
                    oItem = OdvOptionViewItem.CreateInstance("timetable", optionOdvCommand);
                }
                oItems.Add(oItem);
            }

            return oItems;
        }

        /// <summary>
        /// Builds columns to match SetContent: a Star column for each shown item, an Auto separator
        /// column before every shown item except the first, and two extra Auto columns when there
        /// are more than three items. For example, two items give Star, Auto, Star, and five items
        /// give Star, Auto, Star, Auto, Star, Auto, Auto.
        /// </summary>
        private void InitLayout()
        {
            ColumnSpacing = 0;
            if (_items == null)
            {
                return;
            }

            BackgroundColor = (Color)Application.Current.Resources["OdvOptionViewBackgroundColor"];
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // lastIndex caps the loop at three shown items even when more exist.
            var lastIndex = Math.Min(_items.Count, MAX_NUMBER_OF_ENTRIES);
            for (int i = 0; i < lastIndex; i++)
            {
                if (i != 0)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }

                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The separator and more-button columns are appended only on the third shown item,
                // and only if at least one item is left over.
                if (i == MAX_NUMBER_OF_ENTRIES - 1 && i < _items.Count - 1)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }
            }
        }

        /// <summary>
        /// Places children in the columns InitLayout made. With five items, items 0, 1 and 2 go to
        /// columns 0, 2 and 4 with separators in 1 and 3. Item 3 adds a separator at column 5 and
        /// the more view at column 6 and joins _moreItems. Item 4 only joins _moreItems.
        /// </summary>
        private void SetContent()
        {
            if (_items == null)
            {
                return;
            }
            var currentColumnIndex = 0;
            int counter = 0;
            foreach (var item in _items)
            {
                if (counter < MAX_NUMBER_OF_ENTRIES)
                {
                    if (counter != 0)
                    {
                        Children.Add(GetVerticalSeparator(), currentColumnIndex, 0);
                        currentColumnIndex++;
                    }
                    Children.Add(item, currentColumnIndex, 0);
                    currentColumnIndex++;
                }
                else if (counter == MAX_NUMBER_OF_ENTRIES && counter < _items.Count)
                {
                    Children.Add(GetVerticalSeparator(), currentColumnIndex, 0);
                    currentColumnIndex++;
                    Children.Add(GetMoreView(), currentColumnIndex, 0);
                    _moreItems.Add(item);
                }
                else
                {
                    _moreItems.Add(item);
                }
                counter++;
            }
        }

        /// <summary>
        /// Virtual so the more button can be replaced. This version attaches the tap handler that
        /// opens the overflow action sheet.
        /// </summary>
        protected virtual View GetMoreView()
        {
            Grid grid = new Grid();
            grid.SetAutomationProperties("OdvOptionView.View.More", I18n.Get("Toolbar_More"));
            var moreImage = new Image
            {
                Source = ImageHelper.GetImageSource("odv_option_more", true),
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            moreImage.SetAutomationProperties("OdvOptionView.View.More.Image.More");
            grid.Children.Add(moreImage);
            SetMoreGestureRecognizer(grid);
            return grid;
        }

        protected virtual View GetVerticalSeparator()
        {
            // The separator is one unit wide inside an Auto column, so each separator column is
            // only as wide as the line it draws.
            var bv = new BoxView
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["OdvOptionViewSeparatorColor"],
            };
            bv.SetAutomationProperties("OdvOptionView.View.Separator");
            return bv;
        }

        private void SetMoreGestureRecognizer(View moreGrid)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                // The sheet lists the overflow items' current Text in their stored order.
                List<string> actionSheetOptions = new List<string>();
                foreach (OdvOptionViewItem item in _moreItems)
                {
                    actionSheetOptions.Add(item.Text);
                }

                // DisplayActionSheet returns the tapped button's text, the Cancel text, or null
                // when dismissed without a choice.
                var result = await Application.Current.MainPage.DisplayActionSheet(I18n.Get("OdvDetailOption_MorePopUpTitle"), I18n.Get("Cancel"), null, actionSheetOptions.ToArray());
                if (result != null)
                {
                    // determine which option is selected and fire command of that option item
                    foreach (OdvOptionViewItem item in _moreItems)
                    {
                        // Matching is by displayed text, so two overflow items with the same Text
                        // would both fire.
                        if (item.Text.Equals(result))
                        {
                            // toggle between showing and hiding the operating area
                            if (item.Tag.Equals("opArea") || item.Tag.Equals("opAreaHide"))
                            {
                                // The tag is swapped before firing, so the next time the sheet
                                // opens it shows the other label: 'opArea' becomes 'opAreaHide',
                                // and the text is looked up under OdvDetailOption_opAreaHide. Only
                                // overflow items are toggled here; an opArea item shown inline
                                // keeps its tag.
                                item.Tag = item.Tag.Equals("opArea") ? "opAreaHide" : "opArea";
                                item.Text = I18n.Get("OdvDetailOption_" + item.Tag);
                            }
                            item.FireCommands();
                        }
                    }
                }
            };
            moreGrid.GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
