using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Utils
{
    /// <summary>
    /// Toolbar item that keeps its action, so ToolbarHelper can also offer it in the "more" sheet.
    /// </summary>
    public class EvletroToolbarItem : ToolbarItem
    {
        public Action ActivatedAction { get; private set; }

        public EvletroToolbarItem(string text, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
            : base(text, icon, activated, order, priority)
        {
            ActivatedAction = activated;
        }
    }
}
