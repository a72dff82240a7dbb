// Stand-in for the phone's display and touch screen: reads what the Forms page tree shows (the open
// dialog, else the top modal page, else the page the master-detail, navigation and tabbed pages have
// in front, with the Forms views the activity lays over it) and writes it as text: the title, then
// the visible labels, entries, buttons, switches, pickers, list rows and toolbar items, numbered.
// Pages that come on screen get Appearing and pages that leave it Disappearing, as the platform's
// page renderers send them. A tap goes to the element and up its parents to the first that takes
// it, through the control's own path: a button's click, a tap gesture, a list row's tap, a toolbar
// item's command, a switch's toggle, a picker's choice dialog; a control inside a row that takes
// taps of its own is numbered after the row, and a long press on a row opens its context actions.
// A map lists the icons it draws (MapIcons); a web view shows its page's text and links (Browser);
// a page its renderer draws with native views shows those, and a finger drags between them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Evletro.Stubs.Host
{
    public sealed class Screen
    {
        public sealed class Item
        {
            internal Item(string text, Action tap, Action<string> type = null) { Text = text; TapAction = tap; TypeAction = type; }
            public string Text { get; }
            /// <summary>The native view the element is, on a page a renderer draws natively.</summary>
            internal Android.Views.View Native { get; init; }
            /// <summary>The list row the element is.</summary>
            internal Cell Cell { get; init; }
            internal Action TapAction { get; }
            internal Action<string> TypeAction { get; }
            public void Tap() => TapAction?.Invoke();
            public void Type(string text)
            {
                if (TypeAction == null)
                    Console.WriteLine("(no text can be typed there)");
                else
                    TypeAction(text);
            }
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Page, Xamarin.Forms.Platform.Android.IVisualElementRenderer> renderers
            = new System.Runtime.CompilerServices.ConditionalWeakTable<Page, Xamarin.Forms.Platform.Android.IVisualElementRenderer>();
        readonly Dialogs dialogs;
        readonly Browser browser = new Browser();
        readonly List<Item> items = new List<Item>();
        Android.Views.View nativeWindow;
        List<Page> attached = new List<Page>();

        public Screen(Dialogs dialogs) { this.dialogs = dialogs; }

        /// <summary>The page in front (under any dialog).</summary>
        public Page Page { get; private set; }

        /// <summary>The number of the first element whose text holds the given words, or 0.</summary>
        public int Find(string words) => items.FindIndex(i => i.Text != null && i.Text.Contains(words)) + 1;

        public Item At(int number)
        {
            if (number >= 1 && number <= items.Count)
                return items[number - 1];
            return new Item(null, () => NoElement(number));
        }

        public static void NoElement(int number) => Console.WriteLine("(there is no element " + number + ")");

        /// <summary>Looks at the screen: updates what is attached and returns it as text.</summary>
        public string Render()
        {
            items.Clear();
            var root = Application.Current?.MainPage;
            var modal = root?.Navigation.ModalStack.LastOrDefault();
            var top = modal ?? root;
            var now = new List<Page>();
            if (top != null)
                Attach(top, now);
            foreach (var gone in attached.Where(p => !now.Contains(p)).Reverse())
            {
                if (gone is FlyoutPage flyout)
                    ((IFlyoutPageController)flyout).BackButtonPressed -= CloseDrawer;
                gone.SendDisappearing();
            }
            foreach (var come in now.Where(p => !attached.Contains(p)))
            {
                if (come is FlyoutPage flyout)
                    ((IFlyoutPageController)flyout).BackButtonPressed += CloseDrawer;
                Enable(come);
                CreateRenderer(come);
                come.SendAppearing();
            }
            attached = now;
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            var drawer = new Rectangle(0, 0, Math.Min(screen.Width - 56, 320), screen.Height);
            foreach (var page in attached)
            {
                Enable(page);
                if (page is FlyoutPage flyout)
                {
                    ((IFlyoutPageController)flyout).FlyoutBounds = drawer;
                    ((IFlyoutPageController)flyout).DetailBounds = screen;
                }
                var bounds = page.Parent is FlyoutPage parent && parent.Flyout == page ? drawer : screen;
                if (page.Bounds != bounds)
                    page.Layout(bounds);
            }

            Page = top == null ? null : Shown(top);
            var text = new StringBuilder();
            if (dialogs.Current != null)
            {
                text.AppendLine("== " + dialogs.Current.Title + " ==  [dialog" + (Page == null ? "" : " over " + Page.GetType().Name) + "]");
                if (!string.IsNullOrEmpty(dialogs.Current.Message))
                    text.AppendLine(dialogs.Current.Message);
                items.AddRange(dialogs.Current.Choices);
            }
            else if (Page == null)
            {
                text.AppendLine("== (nothing on screen) ==");
            }
            else
            {
                text.AppendLine("== " + (string.IsNullOrEmpty(Page.Title) ? Page.GetType().Name : Page.Title) + " ==  [" + Page.GetType().Name + "]");
                Walk(Page);
                // The Forms views the activity lays over its page: their renderers in the window.
                if (Android.App.Instrumentation.ResumedActivity?.Window.DecorView is Android.Views.ViewGroup decor)
                    for (int i = 0; i < decor.ChildCount; i++)
                        if (decor.GetChildAt(i) is Xamarin.Forms.Platform.Android.IVisualElementRenderer overlay && overlay.Element != null)
                        {
                            Enable(overlay.Element);
                            Walk(overlay.Element);
                        }
                // A page whose renderer draws it with native views (the drag-and-drop grid) shows those.
                nativeWindow = renderers.TryGetValue(Page, out var drawn) && drawn.View is Android.Views.ViewGroup window && window.ChildCount > 0 ? window : null;
                if (nativeWindow != null)
                    WalkNative(nativeWindow);
                for (Element e = Page; e != null; e = e.Parent)
                    if (e is Page page)
                        foreach (var tool in page.ToolbarItems)
                            AddToolbarItem(tool);
            }
            for (int i = 0; i < items.Count; i++)
                text.AppendLine((i + 1).ToString(CultureInfo.InvariantCulture).PadLeft(3) + "  " + items[i].Text);
            return text.ToString();
        }

        /// <summary>The pages whose renderers are on screen: containers, their shown children, masters.</summary>
        /// <summary>The back key closes an open side menu, as the drawer of Android's flyout page does.</summary>
        static void CloseDrawer(object sender, BackButtonPressedEventArgs e)
        {
            var flyout = (FlyoutPage)sender;
            if (flyout.IsPresented && ((IFlyoutPageController)flyout).CanChangeIsPresented)
            {
                flyout.IsPresented = false;
                e.Handled = true;
            }
        }

        /// <summary>A page that comes on screen gets the renderer the app exports for it, as the platform
        /// builds one for each page it shows; pages without one show through the Forms tree alone.</summary>
        static void CreateRenderer(Page page)
        {
            if (!renderers.TryGetValue(page, out _) && Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(page) != null)
                renderers.Add(page, Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(page, Xamarin.Forms.Forms.Context));
        }

        /// <summary>What creating the element's renderer does: it and all it holds are live on the
        /// platform (they measure, and a page's pending alerts go out).</summary>
        void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            // A picker asked for the focus (Focus()) opens its choice dialog, as its renderer does.
            if (element is Picker picker)
            {
                picker.FocusChangeRequested -= PickerFocusRequested;
                picker.FocusChangeRequested += PickerFocusRequested;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                if (!(child is Page))
                    Enable(child);
        }

        static void Attach(Page page, List<Page> list)
        {
            list.Add(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    if (flyout.Flyout != null) Attach(flyout.Flyout, list);
                    if (flyout.Detail != null) Attach(flyout.Detail, list);
                    break;
                case NavigationPage navigation when navigation.CurrentPage != null:
                    Attach(navigation.CurrentPage, list);
                    break;
                case MultiPage<Page> multi when multi.CurrentPage != null:
                    Attach(multi.CurrentPage, list);
                    break;
            }
        }

        static Page Shown(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    var inFront = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                    return inFront == null ? page : Shown(inFront);
                case NavigationPage navigation when navigation.CurrentPage != null:
                    return Shown(navigation.CurrentPage);
                case MultiPage<Page> multi when multi.CurrentPage != null:
                    return Shown(multi.CurrentPage);
                default:
                    return page;
            }
        }

        void Add(string text, Action tap, Action<string> type = null) => items.Add(new Item(text.Replace("\n", " / "), tap, type));

        void AddToolbarItem(ToolbarItem tool)
        {
            var name = !string.IsNullOrEmpty(tool.Text) ? tool.Text : Describe(tool.IconImageSource) ?? "icon";
            Add("[toolbar: " + name + "]" + (tool.IsEnabled ? "" : " (disabled)"), () =>
            {
                if (tool.IsEnabled)
                    ((IMenuItemController)tool).Activate();
            });
        }

        /// <summary>Lists the element and what it holds; says whether anything was listed.</summary>
        bool Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return false;
            int before = items.Count;
            if (element is Com.Evletro.Common.Maps.Skia.EvletroSkiaMapView map)
                foreach (var icon in MapIcons.On(map))
                    Add(icon.text, icon.tap);
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                        Add(text.Trim() + (Tappable(label) is VisualElement taker ? Disabled(taker) : ""), () => TapAt(label));
                    break;
                case Entry entry:
                    Add("[entry: " + Shows(entry.Text, entry.Placeholder) + "]", () => Focus(entry), typed =>
                    {
                        Focus(entry);
                        entry.Text = typed;
                        entry.SendCompleted();
                        Unfocus(entry);
                    });
                    break;
                case Editor editor:
                    Add("[text box: " + Shows(editor.Text, editor.Placeholder) + "]", () => Focus(editor), typed =>
                    {
                        Focus(editor);
                        editor.Text = typed;
                        editor.SendCompleted();
                        Unfocus(editor);
                    });
                    break;
                case SearchBar search:
                    Add("[search: " + Shows(search.Text, search.Placeholder) + "]", () => Focus(search), typed =>
                    {
                        Focus(search);
                        search.Text = typed;
                        search.OnSearchButtonPressed();
                    });
                    break;
                case Button _:
                case ImageButton _:
                case Switch _:
                case CheckBox _:
                    Add("[" + ControlName(element) + "]" + Disabled((VisualElement)element), () => TapAt(element));
                    break;
                case Picker picker:
                    Add("[picker" + (string.IsNullOrEmpty(picker.Title) ? "" : " " + picker.Title) + ": "
                        + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-") + "]" + Disabled(picker),
                        () => TapAt(picker));
                    break;
                case DatePicker date:
                    Add("[date: " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "]" + Disabled(date), () => TapAt(date),
                        typed => date.Date = DateTime.Parse(typed, CultureInfo.InvariantCulture));
                    break;
                case TimePicker time:
                    Add("[time: " + time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + "]" + Disabled(time), () => TapAt(time),
                        typed => time.Time = TimeSpan.Parse(typed, CultureInfo.InvariantCulture));
                    break;
                case Slider slider:
                    Add("[slider: " + slider.Value.ToString(CultureInfo.InvariantCulture) + "]" + Disabled(slider), () => TapAt(slider),
                        typed => slider.Value = double.Parse(typed, CultureInfo.InvariantCulture));
                    break;
                case ListView list:
                    WalkList(list);
                    break;
                case WebView web:
                    var loaded = browser.Show(web);
                    Add("[web page: " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? html.BaseUrl ?? "html" : "-") + "]"
                        + (loaded.Text.Length > 0 ? " " + loaded.Text : ""), () => TapAt(web));
                    foreach (var link in loaded.Links)
                        Add("[link: " + link.Text + "]", () => browser.Follow(web, link.Url));
                    break;
                case Image image:
                    if (Tappable(image) is VisualElement imageTaker)
                        Add("[" + (Describe(image.Source) ?? imageTaker.AutomationId ?? "image") + "]", () => TapAt(image));
                    break;
                default:
                    foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                        Walk(child);
                    break;
            }
            if (items.Count == before && element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Add("[" + (AutomationProperties.GetName(view) ?? view.AutomationId ?? view.GetType().Name) + "]", () => TapAt(view));
            return items.Count > before;
        }

        /// <summary>Lists native views: those that take a touch or a dropped drag as one element with
        /// what they show (texts, pictures), else their visible texts.</summary>
        void WalkNative(Android.Views.View view)
        {
            if (view.Visibility != Android.Views.ViewStates.Visible)
                return;
            if (view != nativeWindow && (view.TakesTouch || view.TakesDrag))
            {
                var shows = NativeTexts(view).ToList();
                items.Add(new Item("[" + (shows.Count > 0 ? string.Join(" | ", shows) : "empty") + "]", () => NativeTap(view)) { Native = view });
            }
            else if (view is Android.Widget.TextView text && !string.IsNullOrWhiteSpace(text.Text))
                Add(text.Text, null);
            else if (view is Android.Views.ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    WalkNative(group.GetChildAt(i));
        }

        static IEnumerable<string> NativeTexts(Android.Views.View view)
        {
            if (view.Visibility != Android.Views.ViewStates.Visible)
                yield break;
            if (view is Android.Widget.TextView text && !string.IsNullOrWhiteSpace(text.Text))
                yield return text.Text;
            if (view is Android.Widget.ImageView image && image.Drawable is Android.Graphics.Drawables.BitmapDrawable picture)
                yield return "picture " + picture.IntrinsicWidth + "x" + picture.IntrinsicHeight;
            if (view is Android.Views.ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var shown in NativeTexts(group.GetChildAt(i)))
                        yield return shown;
        }

        static Android.Views.MotionEvent Finger(Android.Views.MotionEventActions action)
            => Android.Views.MotionEvent.Obtain(0, Environment.TickCount64, action, 0, 0, 0);

        /// <summary>A finger put on a native view and lifted; a drag it starts ends where it began.</summary>
        void NativeTap(Android.Views.View view)
        {
            view.DispatchTouchEvent(Finger(Android.Views.MotionEventActions.Down));
            if (!Android.Views.View.DropDrag(nativeWindow, view))
            {
                view.DispatchTouchEvent(Finger(Android.Views.MotionEventActions.Up));
                view.PerformClick();
            }
        }

        /// <summary>A finger put on one native element, moved onto another and lifted there.</summary>
        public void Drag(int from, int to)
        {
            var source = At(from).Native;
            var target = At(to).Native;
            if (source == null || target == null)
            {
                Console.WriteLine("(drag N M moves an element of a native page onto another)");
                return;
            }
            source.DispatchTouchEvent(Finger(Android.Views.MotionEventActions.Down));
            if (!Android.Views.View.DropDrag(nativeWindow, target))
                Console.WriteLine("(nothing can be dragged from there)");
        }

        void WalkList(ListView list)
        {
            if (list.Header is Element header)
                Walk(header);
            var rows = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < rows.Count; g++)
                {
                    var heading = CellText(rows[g]);
                    if (heading.Length > 0)
                        Add("-- " + heading + " --", null);
                    var group = ((ITemplatedItemsList<Cell>)rows).GetGroup(g);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        var cell = group[i];
                        Enable(cell);
                        AddRow(cell, () => TapRow(list, cell, () => list.NotifyRowTapped(groupIndex, index, cell)));
                    }
                }
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    int index = i;
                    var cell = rows[i];
                    Enable(cell);
                    AddRow(cell, () => TapRow(list, cell, () => list.NotifyRowTapped(index, cell)));
                }
            }
            if (list.Footer is Element footer)
                Walk(footer);
        }

        /// <summary>A row, then the controls inside it that take taps of their own (a favourite's star),
        /// numbered like other controls.</summary>
        void AddRow(Cell cell, Action tap)
        {
            items.Add(new Item("row: " + CellText(cell).Replace("\n", " / "), tap) { Cell = cell });
            if ((cell as ViewCell)?.View is View row)
                foreach (var child in ((IElementController)row).LogicalChildren.ToList())
                    AddRowControls(child);
        }

        void AddRowControls(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (Tappable(element) is VisualElement control && control == element)
            {
                Add("[" + ControlName(element) + "]" + Disabled(control), () => TapAt(element));
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                AddRowControls(child);
        }

        /// <summary>What a control shows: its text or picture, else its name for screen readers.</summary>
        static string ControlName(Element element) => element switch
        {
            Button button when !string.IsNullOrEmpty(button.Text) => button.Text,
            Button button => Describe(button.ImageSource) ?? "button",
            ImageButton imageButton => Describe(imageButton.Source) ?? "image button",
            Switch toggle => "switch: " + (toggle.IsToggled ? "on" : "off"),
            CheckBox check => check.IsChecked ? "x" : " ",
            _ => Texts(element).FirstOrDefault() ?? Marks(element).FirstOrDefault() ?? (element as View)?.AutomationId ?? element.GetType().Name,
        };

        /// <summary>The pictures and screen-reader names in an element, outermost first.</summary>
        static IEnumerable<string> Marks(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            if (!string.IsNullOrEmpty(AutomationProperties.GetName(element)))
                yield return AutomationProperties.GetName(element);
            if (element is Image image && Describe(image.Source) is string picture)
                yield return picture;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                foreach (var inner in Marks(child))
                    yield return inner;
        }

        /// <summary>A long press on a list row: its context actions (rename, delete) open as a dialog.</summary>
        public void Hold(int number)
        {
            var cell = At(number).Cell;
            if (cell == null || cell.ContextActions.Count == 0)
            {
                Console.WriteLine("(a long press does nothing there)");
                return;
            }
            dialogs.Open(new Dialogs.Dialog(CellText(cell), null,
                cell.ContextActions.Select(action => ("[" + action.Text + "]", (Action)(() => ((IMenuItemController)action).Activate()))).ToList(), null));
        }

        /// <summary>A finger in the middle of a row. The cell's renderer lays the row's view out at the
        /// list's width; the touch goes to the innermost view under the finger and up its parents to the
        /// first that takes taps, which then has it; if no view of the row takes it, the list's row tap
        /// runs (ItemTapped, ItemSelected).</summary>
        void TapRow(ListView list, Cell cell, Action rowTapped)
        {
            if (!list.IsEnabled || !cell.IsEnabled)
                return;
            var row = (cell as ViewCell)?.View;
            var target = row == null ? null : Tappable(Under(row, list.Width > 0 ? list.Width : Device.Info.ScaledScreenSize.Width));
            for (Element e = target; e != null; e = e.Parent)
                if (e == row)
                {
                    TapAt(target);
                    return;
                }
            rowTapped();
        }

        static Element Under(View row, double width)
        {
            var height = row.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
            row.Layout(new Rectangle(0, 0, width, height));
            Element under = row;
            var point = new Point(width / 2, height / 2);
            while (true)
            {
                var child = ((IElementController)under).LogicalChildren.OfType<View>().Reverse()
                    .FirstOrDefault(v => v.IsVisible && !v.InputTransparent && v.Bounds.Contains(point));
                if (child == null)
                    return under;
                point = new Point(point.X - child.X, point.Y - child.Y);
                under = child;
            }
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    return string.Join(" | ", new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                case SwitchCell toggle:
                    return toggle.Text + " [" + (toggle.On ? "on" : "off") + "]";
                case EntryCell entry:
                    return entry.Label + " [" + entry.Text + "]";
                case ViewCell view when view.View != null:
                    return string.Join(" | ", Texts(view.View));
                default:
                    return "";
            }
        }

        static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            var own = element switch
            {
                Label label => label.FormattedText?.ToString() ?? label.Text,
                Button button => button.Text,
                Entry entry => entry.Text,
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(own))
                yield return own.Trim();
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                foreach (var text in Texts(child))
                    yield return text;
        }

        /// <summary>The element or its nearest parent that takes a tap.</summary>
        static VisualElement Tappable(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is Button || e is ImageButton || e is Switch || e is CheckBox || e is Picker || e is DatePicker || e is TimePicker || e is RadioButton)
                    return (VisualElement)e;
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired <= 1))
                    return view;
            }
            return null;
        }

        /// <summary>A finger on the element: the first element from it upwards that takes taps gets it.</summary>
        void TapAt(Element element)
        {
            var target = Tappable(element);
            if (target == null || !target.IsEnabled)
                return;
            switch (target)
            {
                case Button button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case ImageButton imageButton:
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    break;
                case RadioButton radio:
                    radio.IsChecked = true;
                    break;
                case Picker picker:
                    OpenChoices(picker);
                    break;
                case DatePicker _:
                case TimePicker _:
                    Focus(target);
                    Console.WriteLine("(type the value: type N yyyy-mm-dd or hh:mm)");
                    Unfocus(target);
                    break;
                default:
                    foreach (var tap in ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList())
                        tap.SendTapped((View)target);
                    break;
            }
        }

        void PickerFocusRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
            {
                OpenChoices((Picker)sender);
                e.Result = true;
            }
        }

        /// <summary>The picker's choice dialog; as it closes, chosen or cancelled, the picker loses the focus.</summary>
        void OpenChoices(Picker picker)
        {
            Focus(picker);
            dialogs.Open(new Dialogs.Dialog(picker.Title ?? "", null,
                picker.Items.Select((name, i) => (name, (Action)(() => { picker.SelectedIndex = i; Unfocus(picker); }))).ToList(), () => Unfocus(picker)));
        }

        static void Focus(VisualElement element) => ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        static void Unfocus(VisualElement element) => ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);

        static string Shows(string text, string placeholder) => !string.IsNullOrEmpty(text) ? text : "(" + placeholder + ")";
        static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        static string Describe(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            FontImageSource font => font.Glyph,
            _ => null,
        };
    }
}
