/*
 * A Xamarin.Forms list view with a scroll-enabled flag, true by default, and an OnScrolled method
 * that hides the keyboard when scrolled down and then relays the event.
 */
using System;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
namespace Com.Evletro.Companion.Views
{
    public class EvletroListView : ListView
    {
        // enable or disable scroll view
        public bool IsScrollEnabled { get; set; }
        internal ListViewCachingStrategy CachingStrategy { get; private set; }
        public EvletroListView()
        {
            this.IsScrollEnabled = true;
        }
        public EvletroListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            this.IsScrollEnabled = true;
            // Only this constructor sets an empty footer; the parameterless one leaves the footer
            // unset.
            this.Footer = "";
        }
        public event EventHandler<ScrolledEventArgs> Scrolled;
        public void OnScrolled(ScrolledEventArgs args)
        {
            // hide the keyboard as you scroll
            var isKeyboardShown = DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.NewInstance).KeyboardIsShown();
            // A ScrollY above zero means the list has moved off its top, so at zero the keyboard
            // stays.
            if (args.ScrollY > 0 && isKeyboardShown)
                DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.NewInstance).HideKeyboard();
            this.Scrolled?.Invoke(this, args);
        }
    }
}
