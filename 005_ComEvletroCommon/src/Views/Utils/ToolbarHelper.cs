/*
 * Replaces a page's toolbar items with a given list. On iOS, Primary and Secondary items are added
 * directly, while items of any other order are gathered behind one "More" item. That item opens an
 * action sheet listing their texts and runs the chosen item's action. Other platforms add every
 * item unchanged, and a null or empty list leaves the toolbar cleared.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Com.Evletro.Common.I18n;
using System.Collections.Generic;
using Xamarin.Essentials;
using Com.Evletro.Common.Extensions;
using System.Runtime;

namespace Com.Evletro.Common.Views.Utils
{
    using Page = Xamarin.Forms.Page;
    public static class ToolbarHelper
    {

        public static void UpdateToolbar(Page page, List<EvletroToolbarItem> toolbarItemsToAdd)
        {
            // Clearing first means a null or empty list still removes the old items.
            page.ToolbarItems.Clear();
            if (toolbarItemsToAdd == null || toolbarItemsToAdd.Count == 0)
            {
                return;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                var toolbarItemsToAddOnMoreIcon = new List<ToolbarItem>();

                foreach (var item in toolbarItemsToAdd)
                {
                    // Items whose order is neither Primary nor Secondary, such as Default, go
                    // behind the "More" entry.
                    if (item.Order == ToolbarItemOrder.Primary || item.Order == ToolbarItemOrder.Secondary)
                    {
                        page.ToolbarItems.Add(item); 
                    }
                    else
                    {
                        toolbarItemsToAddOnMoreIcon.Add(item);
                    }
                }

                if(toolbarItemsToAddOnMoreIcon.Count > 0)
                {
                    var keys = new List<string>();
                    var moreActions = new Dictionary<string, Action>();

                    foreach (EvletroToolbarItem item in toolbarItemsToAddOnMoreIcon)
                    {
                        // The sheet shows the texts from keys, and moreActions maps the same text
                        // back to the item's action.
                        keys.Add(item.Text);
                        moreActions.AddOrReplace(item.Text, item.ActivatedAction);
                    }

                    var ToolbarItemMore = new ToolbarItem(I18n.I18n.Get("Toolbar_More"), "toolbar_more.png", async () =>
                    {                        
                        // The sheet returns the chosen button text, the cancel text or null, and
                        // only a text found in moreActions runs an action.
                        string action = await page.DisplayActionSheet("", I18n.I18n.Get("Cancel"), null, keys.ToArray());
                        if (action != null && moreActions.ContainsKey(action))
                        {
                            moreActions[action]();
                        }
                    }, ToolbarItemOrder.Secondary);

                    ToolbarItemMore.SetAutomationProperties("ActionMenuItemView.More", I18n.I18n.Get("Toolbar_More"));
                    page.ToolbarItems.Add(ToolbarItemMore);
                }
            }
            else
            {
                foreach (var toolbarItemToAdd in toolbarItemsToAdd)
                {
                    page.ToolbarItems.Add(toolbarItemToAdd);
                }
            }
        }
    }
}
