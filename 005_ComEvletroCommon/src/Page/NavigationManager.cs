/*
 * Keeps one navigation stack per sidebar section and swaps them into the Detail of a single
 * MasterDetailPage, so each section keeps its pushed pages while the user moves between sections.
 * A section is opened by tag. The tag is looked up in the configured sidebar entries to get its
 * start page type and default bundle. Then either the cached stack for that tag is reattached, or
 * a new stack is built around a freshly created start page. Before each switch the outgoing tag,
 * bundle and top page are recorded, so SwitchToLastSection can go back and the page being shown
 * learns where the user came from. The push and pop helpers act on the current Detail's
 * navigation, and section switching and those helpers need MasterDetailPage to be assigned first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Profile;
using Xamarin.Forms;

namespace Com.Evletro.Common.Page
{
    public class NavigationManager
    {
        /// <summary>
        /// Created lazily by Instance with a plain null check and no locking.
        /// </summary>
        private static NavigationManager _instance;

        /// <summary>
        /// Together with _lastTag, holds the section that was current before the latest switch;
        /// SwitchToLastSection reopens it.
        /// </summary>
        private EvletroBundle _lastBundle;
        /// <summary>
        /// One navigation page per section tag, added the first time a tag is opened and kept so
        /// the section reopens with its pushed pages intact; emptied only by ClearNavigationStack.
        /// </summary>
        private readonly Dictionary<string, EvletroNavigationPage> _navigationStacks = new Dictionary<string, EvletroNavigationPage>();
        private string _lastTag = string.Empty;

        private NavigationManager()
        {
        }

        public static NavigationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NavigationManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Tag of the section being left and the type of its top page, recorded at the start of a
        /// switch; the Type is passed to OnNavigatedTo of a reattached page. Holds a null key and
        /// value until a switch happens while stacks are cached.
        /// </summary>
        public KeyValuePair<string, Type> lastPage { get; set; }
        /// <summary>
        /// Returns null when there is no Detail. The casts require the Detail to be an
        /// EvletroNavigationPage and the top page to be an EvletroContentPage.
        /// </summary>
        public EvletroContentPage CurrentPage
        {
            get
            {
                if (MasterDetailPage == null || MasterDetailPage.Detail == null)
                {
                    return null;
                }

                // Modal pages sit above the navigation stack, so the last one pushed is the page
                // the user sees.
                if (MasterDetailPage.Detail.Navigation.ModalStack.Count > 0)
                {
                    return (EvletroContentPage) MasterDetailPage.Detail.Navigation.ModalStack.Last();
                }

                return (EvletroContentPage) ((EvletroNavigationPage) MasterDetailPage.Detail).CurrentPage;
            }
        }
        /// <summary>
        /// Assigned during every section switch; its previous value moves to _lastTag at that
        /// moment.
        /// </summary>
        public string CurrentSectionTag { get; set; }
        public EvletroBundle CurrentBundle { get; set; }
        public Type MainPageType { get; set; }
        public MasterDetailPage MasterDetailPage { get; set; }

        /// <summary>
        /// Drops every cached section stack, so the next switch to any tag builds a fresh stack.
        /// The Detail currently shown stays in place.
        /// </summary>
        public void ClearNavigationStack()
        {
            _navigationStacks.Clear();
        }

        
        #region Sync Method
        
        /// <summary>
        /// Ignores the lookup result and always returns true. Because a switch stores the current
        /// tag as the new _lastTag, calling this twice toggles between two sections: with A current
        /// and B last, it opens B, and the next call opens A. The null-coalescing keeps tag.Equals
        /// from failing when no earlier section exists.
        /// </summary>
        public bool SwitchToLastSection()
        {
            SwitchToSection(_lastTag ?? string.Empty, _lastBundle);
            return true;
        }
        
        /// <summary>
        /// Resolves a tag to its page type through AppConfig's sidebar entries and opens it, or
        /// returns false without navigating when no entry matches. tag must not be null. An entry's
        /// own bundle replaces the caller's bundle, and if several entries share the tag the last
        /// one wins.
        /// </summary>
        public bool SwitchToSection(string tag, EvletroBundle bundle = null)
        {
            // TRIPS_MAP is handled by storing "Map" as the global TripOpeningPage value and
            // opening the TRIPS section instead; the caller's bundle is not passed on.
            if (tag.Equals(SidebarMenuEntry.TRIPS_MAP))
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TripOpeningPage", "Map");
                return SwitchToSection(SidebarMenuEntry.TRIPS);
            }
            
            Type genericType = null;
            
            foreach (var entry in AppConfig.Instance.SidebarMenu_Entries)
            {
                if (tag.Equals(entry.Key))
                {
                    genericType = entry.PageType;
                    if (entry.Bundle != null)
                    {
                        bundle = entry.Bundle;
                    }
                }    
            }

            if (genericType == null)
            {
                return false;
            }

            SwitchToSection(tag, genericType, bundle);

            return true;
        }
        
        /// <summary>
        /// Core switch, in this order. Does nothing if MasterDetailPage is null. It pops a modal
        /// page, records the outgoing tag, bundle and page, and calls OnNavigatedFrom on the page
        /// being left. It then reattaches the cached stack for tag or builds one from startingType.
        /// Finally it stores tag as LastUsedPage when allowed. Passing pressedButtonBack leaves
        /// lastPage unchanged.
        /// </summary>
        public void SwitchToSection(string tag, Type startingType, EvletroBundle bundle = null, bool pressedButtonBack = false)
        {
            if (MasterDetailPage == null)
            {
                return;
            }
            
            // The modal pop is started but not awaited, so the rest of the switch runs while it is
            // in progress.
            MasterDetailPage.Detail?.Navigation.PopModalAsync();
            
            // Saved before CurrentSectionTag is overwritten, so _lastTag ends up as the section
            // being left.
            _lastTag = CurrentSectionTag;
            _lastBundle = CurrentBundle;
            
            CurrentSectionTag = tag;
            CurrentBundle = bundle;

            // Skipped while no stack is cached. Otherwise it finds the tag whose cached navigation
            // page is the current Detail by reference (null key if none) and pairs it with the
            // type of the page on top.
            if (!pressedButtonBack && _navigationStacks.Count > 0)
            {
                string lastTag = _navigationStacks.FirstOrDefault(x => x.Value == (EvletroNavigationPage) MasterDetailPage.Detail).Key;
                lastPage = new KeyValuePair<string, Type>(lastTag, CurrentPage.GetType());
            }

            // Reattaching: a non-null bundle overwrites the Bundle of the stack's top page, so the
            // section reopens on the page it was left on, with the new data.
            if (_navigationStacks.ContainsKey(tag))
            {
                // Switch to an existing Stack
                if (MasterDetailPage.Detail != null)
                {
                    (((EvletroNavigationPage) MasterDetailPage.Detail).CurrentPage as EvletroContentPage)?.OnNavigatedFrom(NavigationMode.New);
                }

                if (bundle != null)
                {
                    ((EvletroContentPage) _navigationStacks[tag].CurrentPage).Bundle = bundle;
                }
                // Assigning a blank page first ensures the next assignment changes the Detail
                // property even when the cached stack is already the Detail.
                MasterDetailPage.Detail = new Xamarin.Forms.Page();
                MasterDetailPage.Detail = _navigationStacks[tag];

                (_navigationStacks[tag].CurrentPage as EvletroContentPage)?.OnNavigatedTo(NavigationMode.New, lastPage.Value);
            }
            else
            {
                // Create new Stack
                if (MasterDetailPage.Detail != null)
                {
                    var lastDetailPage = (EvletroNavigationPage) MasterDetailPage.Detail;
                    if (lastDetailPage.CurrentPage != null)
                    {
                        (lastDetailPage.CurrentPage as EvletroContentPage)?.OnNavigatedFrom(NavigationMode.New);
                    }
                }

                // Built with startingType's parameterless constructor and cast, so startingType
                // must be an EvletroContentPage type with such a constructor.
                var startPage = (EvletroContentPage) Activator.CreateInstance(startingType);
                
                if (bundle != null)
                {
                    startPage.Bundle = bundle;
                }
                // A TicketPage opened without a bundle gets one holding the section tag under
                // "key". For example, tag "X" with no bundle yields a bundle with key = "X".
                // CurrentBundle still keeps the null it was given above.
                if (startPage is TicketPage && startPage.Bundle == null)
                {
                    bundle = new EvletroBundle();
                    bundle.PutValue("key", tag);
                    startPage.Bundle = bundle;
                }

                var newNavPage = new EvletroNavigationPage(startPage);

                // This branch only runs when tag is absent, so the call acts as an add.
                _navigationStacks.AddOrReplace(tag, newNavPage);

                // Unlike a reattached stack, the new stack's start page gets no OnNavigatedTo call
                // here.
                MasterDetailPage.Detail = newNavPage;
            }

            if (AppConfig.Instance.OpeningPageValidLastUsedTags.Contains(tag))
            {
                // Only save LastUsedPage for allowed sections
                ProfileManager.Instance.AddAppSetting("LastUsedPage", tag);
            }
        }
        
        #endregion
        
        #region Async Methods
        
        /// <summary>
        /// Same tag lookup as the synchronous overload, but it awaits the async switch. It returns
        /// false without navigating when no sidebar entry has the tag.
        /// </summary>
        public async Task<bool> SwitchToSectionAsync(string tag, EvletroBundle bundle = null)
        {
            if (tag.Equals(SidebarMenuEntry.TRIPS_MAP))
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TripOpeningPage", "Map");
                return await SwitchToSectionAsync(SidebarMenuEntry.TRIPS);
            }
            
            Type genericType = null;
            
            foreach (var entry in AppConfig.Instance.SidebarMenu_Entries)
            {
                if (tag.Equals(entry.Key))
                {
                    genericType = entry.PageType;
                    if (entry.Bundle != null)
                    {
                        bundle = entry.Bundle;
                    }
                }    
            }

            if (genericType == null)
            {
                return false;
            }

            await SwitchToSectionAsync(tag, genericType, bundle);

            return true;
        }
        
        /// <summary>
        /// Async twin of the synchronous switch with two differences: it throws
        /// NotSupportedException when MasterDetailPage is null, and it awaits the modal pop,
        /// attempting it only when a modal page exists. The remaining steps match the synchronous
        /// version, so a change to one overload needs mirroring in the other.
        /// </summary>
        public async Task SwitchToSectionAsync(string tag, Type startingType, EvletroBundle bundle = null, bool pressedButtonBack = false)
        {
            if (MasterDetailPage == null)
            {
                throw new NotSupportedException("No MasterDetailPage has been set");
            }
            
            // Pop the top page of the modal stack
            if (MasterDetailPage.Detail?.Navigation.ModalStack.Count >= 1)
            {
                // Awaited so the modal page is gone before CurrentPage is read below; while a
                // modal is present, CurrentPage would return the modal page instead.
                await MasterDetailPage.Detail?.Navigation.PopModalAsync();
            }
            
            _lastTag = CurrentSectionTag;
            _lastBundle = CurrentBundle;
            
            CurrentSectionTag = tag;
            CurrentBundle = bundle;

            if (!pressedButtonBack && _navigationStacks.Count > 0)
            {
                string lastTag = _navigationStacks.FirstOrDefault(x => x.Value == (EvletroNavigationPage) MasterDetailPage.Detail).Key;
                lastPage = new KeyValuePair<string, Type>(lastTag, CurrentPage.GetType());
            }

            if (_navigationStacks.ContainsKey(tag))
            {
                // Switch to an existing Stack
                if (MasterDetailPage.Detail != null)
                {
                    (((EvletroNavigationPage) MasterDetailPage.Detail).CurrentPage as EvletroContentPage)?.OnNavigatedFrom(NavigationMode.New);
                }

                if (bundle != null)
                {
                    ((EvletroContentPage) _navigationStacks[tag].CurrentPage).Bundle = bundle;
                }
                MasterDetailPage.Detail = new Xamarin.Forms.Page();
                MasterDetailPage.Detail = _navigationStacks[tag];

                (_navigationStacks[tag].CurrentPage as EvletroContentPage)?.OnNavigatedTo(NavigationMode.New, lastPage.Value);
            }
            else
            {
                // Create new Stack
                if (MasterDetailPage.Detail != null)
                {
                    var lastDetailPage = (EvletroNavigationPage) MasterDetailPage.Detail;
                    if (lastDetailPage.CurrentPage != null)
                    {
                        (lastDetailPage.CurrentPage as EvletroContentPage)?.OnNavigatedFrom(NavigationMode.New);
                    }
                }

                var startPage = (EvletroContentPage) Activator.CreateInstance(startingType);
                
                if (bundle != null)
                {
                    startPage.Bundle = bundle;
                }
                if (startPage is TicketPage && startPage.Bundle == null)
                {
                    bundle = new EvletroBundle();
                    bundle.PutValue("key", tag);
                    startPage.Bundle = bundle;
                }

                var newNavPage = new EvletroNavigationPage(startPage);

                _navigationStacks.AddOrReplace(tag, newNavPage);

               MasterDetailPage.Detail = newNavPage;
            }

            if (AppConfig.Instance.OpeningPageValidLastUsedTags.Contains(tag))
            {
                // Only save LastUsedPage for allowed sections
                ProfileManager.Instance.AddAppSetting("LastUsedPage", tag);
            }
        }

        /// <summary>
        /// Pops the current section's stack back to its start page; needs MasterDetailPage and its
        /// Detail to be set.
        /// </summary>
        public async Task PopToRootAsync()
        {
            await MasterDetailPage.Detail.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Pushes onto the current section's stack on the main thread. With both flags false, the
        /// push is skipped when the top page has the same type. forcePush pushes anyway.
        /// replaceIfNeeded first pops a same-type top page without animation, then pushes. The
        /// returned task is always a completed false and does not wait for the push.
        /// </summary>
        public Task PushAsync(EvletroContentPage evletroContentPage, bool forcePush = false, bool replaceIfNeeded = false)
        {
            if (!replaceIfNeeded && !forcePush && IsPageOnTopOfStack(evletroContentPage))
            {
                // Congratulations you already are on this page, so nothing to do.
                return Task.FromResult(false);
            }

            if (replaceIfNeeded && IsPageOnTopOfStack(evletroContentPage))
            {
                // Started without awaiting, before the push below is queued.
                MasterDetailPage.Detail.Navigation.PopAsync(false);
            }

            if (MasterDetailPage != null && MasterDetailPage.Detail != null && MasterDetailPage.Detail.Navigation != null)
            {
                MainThreadHelper.CheckedInvokeOnMainThread(() =>
                {
                    // Animated only on iOS; not awaited, so callers cannot observe when the push
                    // finishes.
                    MasterDetailPage.Detail.Navigation.PushAsync(evletroContentPage, Device.RuntimePlatform == Device.iOS);
                });
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Like PushAsync, but it builds the page from type and args on the main thread. The push
        /// is skipped when the top page already has that type, unless forcePush is set. A
        /// constructor of type must match args, and the result must be an EvletroContentPage.
        /// </summary>
        public Task PushPageTypeAsync(Type type, object[] args, bool forcePush = false)
        {
            if (!forcePush && IsPageTypeOnTopOfStack(type))
            {
                return Task.FromResult(false);
            }
            
            if (MasterDetailPage != null && MasterDetailPage.Detail != null && MasterDetailPage.Detail.Navigation != null)
            {
                MainThreadHelper.CheckedInvokeOnMainThread(() =>
                {
                    var pageToPush = (EvletroContentPage) Activator.CreateInstance(type, args);
                    MasterDetailPage.Detail.Navigation.PushAsync(pageToPush, Device.RuntimePlatform == Device.iOS);
                });
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Pushes a modal page over the current Detail, unless the top modal page has the same type
        /// and forcePush is false. It uses InvokeOnMainThread rather than the checked variant used
        /// by the normal pushes, and always returns a completed false.
        /// </summary>
        public Task PushModalAsync(EvletroContentPage evletroContentPage, bool forcePush = false)
        {
            if (!forcePush && IsPageOnTopOfModalStack(evletroContentPage))
            {
                // Congratulations you already are on this page, so nothing to do.
                return Task.FromResult(false);
            }

            if (MasterDetailPage != null && MasterDetailPage.Detail != null && MasterDetailPage.Detail.Navigation != null)
            {
                MainThreadHelper.InvokeOnMainThread( () =>
                {
                    MasterDetailPage.Detail.Navigation.PushModalAsync(evletroContentPage);
                });
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Pops the top page of the current section's stack, animated only on iOS. Does nothing
        /// without a Detail navigation.
        /// </summary>
        public async Task PopAsync()
        {
            if (MasterDetailPage != null && MasterDetailPage.Detail != null && MasterDetailPage.Detail.Navigation != null)
            {
                await MasterDetailPage.Detail.Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
            }
        }

        public async Task PopModalAsync()
        {
            if (MasterDetailPage != null && MasterDetailPage.Detail != null && MasterDetailPage.Detail.Navigation != null)
            {
                await MasterDetailPage.Detail.Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Compares types only, so any page of the same class on top counts as a match whatever its
        /// bundle. Returns false on an empty stack. Needs MasterDetailPage and its Detail to be
        /// set.
        /// </summary>
        private bool IsPageOnTopOfStack(EvletroContentPage pageToCheck)
        {
            if (MasterDetailPage.Detail.Navigation.NavigationStack?.Count > 0)
            {
                if (MasterDetailPage.Detail.Navigation.NavigationStack.Last().GetType() == pageToCheck.GetType())
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Exact type match: a subclass of type on top does not count.
        /// </summary>
        private bool IsPageTypeOnTopOfStack(Type type)
        {
            if (MasterDetailPage.Detail.Navigation.NavigationStack?.Count > 0)
            {
                if (MasterDetailPage.Detail.Navigation.NavigationStack.Last().GetType() == type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test against the modal stack; false when no modal page is shown.
        /// </summary>
        private bool IsPageOnTopOfModalStack(EvletroContentPage pageToCheck)
        {
            if (MasterDetailPage.Detail.Navigation.ModalStack?.Count > 0)
            {
                if (MasterDetailPage.Detail.Navigation.ModalStack.Last().GetType() == pageToCheck.GetType())
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
