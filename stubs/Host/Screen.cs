// Stands in for the phone platform's screen: decides which pages are visible, plays their appearing and
// disappearing, gives them a size, and shows the page on top as lines of text.
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Text;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BraneTro.Host
{
    sealed class Item
    {
        public int Number;
        public VisualElement View;
        public string Kind;
        public string Name;
        public string Text;
        public string Hint;
        public string Line;
        public List<Row> Rows;
    }

    sealed class Row
    {
        public int Number;
        public int Group;
        public int Index;
        public Cell Cell;
        public string Text;
    }

    sealed class Section
    {
        public Page Page;
        public bool Menu;
        public List<Item> Items = new List<Item>();
    }

    sealed class Screen
    {
        readonly HostSession _session;
        readonly Size _size;
        List<Page> _visible = new List<Page>();
        readonly ConditionalWeakTable<ListView, Tuple<object, HashSet<object>>> _appeared = new ConditionalWeakTable<ListView, Tuple<object, HashSet<object>>>();
        readonly ConditionalWeakTable<ListView, Tuple<object, int>> _scrolledTo = new ConditionalWeakTable<ListView, Tuple<object, int>>();
        readonly ConditionalWeakTable<FormsWebView, StrongBox<int>> _scriptsShown = new ConditionalWeakTable<FormsWebView, StrongBox<int>>();
        Dictionary<Element, string> _names = new Dictionary<Element, string>(ReferenceEqualityComparer.Instance);
        int _toastsShown, _errorsShown, _noticesShown;

        public Screen(HostSession session, Size size)
        {
            _session = session;
            _size = size;
        }

        public IReadOnlyList<Page> Visible => _visible;

        /// <summary>The pages a device would show: the top modal page, else the main page, with the pages they contain.</summary>
        List<Page> Chain()
        {
            var list = new List<Page>();
            var main = _session.App?.MainPage;
            if (main == null)
                return list;
            var modals = main.Navigation.ModalStack;
            Add(modals.Count > 0 ? modals[modals.Count - 1] : main);
            return list;

            void Add(Page page)
            {
                if (page == null) return;
                list.Add(page);
                if (page is FlyoutPage flyout)
                {
                    Add(flyout.Flyout);
                    Add(flyout.Detail);
                }
                else if (page is IPageContainer<Page> container)
                    Add(container.CurrentPage);
            }
        }

        static Page Leaf(Page page) => page switch
        {
            FlyoutPage flyout when flyout.Detail != null => Leaf(flyout.Detail),
            IPageContainer<Page> container when container.CurrentPage != null => Leaf(container.CurrentPage),
            _ => page,
        };

        public Page Top()
        {
            var chain = Chain();
            return chain.Count == 0 ? null : Leaf(chain[0]);
        }

        public FlyoutPage Flyout() => Chain().OfType<FlyoutPage>().LastOrDefault();

        /// <summary>Sends appearing and disappearing where the visible pages changed, sizes them and lets list rows appear.</summary>
        public bool Update()
        {
            var changed = false;
            var now = Chain();
            foreach (var page in Enumerable.Reverse(_visible).Where(p => !now.Contains(p)).ToList())
                changed |= Guard(() => ((IPageController)page).SendDisappearing());
            foreach (var page in now.Where(p => !_visible.Contains(p)).ToList())
                changed |= Guard(() => ((IPageController)page).SendAppearing());
            _visible = now;

            var full = new Rectangle(0, 0, _size.Width, _size.Height);
            foreach (var page in now)
                Guard(() => Enable(page));
            foreach (var page in now)
            {
                Guard(() =>
                {
                    if (page is FlyoutPage flyout)
                    {
                        var controller = (IFlyoutPageController)flyout;
                        // The flyout's width is fixed at 320 units, or 80% of the screen width if
                        // that is less, and the detail fills the whole screen. A device's own
                        // flyout sizes itself by platform instead.
                        controller.FlyoutBounds = new Rectangle(0, 0, Math.Min(320, _size.Width * 0.8), _size.Height);
                        controller.DetailBounds = full;
                    }
                    page.Layout(page.Parent is FlyoutPage parent && parent.Flyout == page ? ((IFlyoutPageController)parent).FlyoutBounds : full);
                    page.ForceLayout();
                });
            }

            foreach (var item in Build().SelectMany(s => s.Items).Where(i => i.Rows != null))
                changed |= AppearRows((ListView)item.View, item.Rows);
            return changed;
        }

        /// <summary>
        /// An exception thrown while a page appears, disappears or lays out goes to
        /// _session.ReportError and the run continues, where on a device it would go unhandled. The
        /// result is always true, so Update reports a change whenever any page left or joined the
        /// visible chain, even if its handler failed.
        /// </summary>
        bool Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { _session.ReportError(e); }
            return true;
        }

        static void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                if (child is not Page)
                    Enable(child);
        }

        /// <summary>
        /// From now on the list shows the rows that fit up to this row number, until its items are reloaded (cleared,
        /// or another ItemsSource), when it shows its top again as a device's list would.
        /// </summary>
        public void ScrollTo(ListView list, int rowNumber)
        {
            if (!(_scrolledTo.TryGetValue(list, out var before) && ReferenceEquals(before.Item1, list.ItemsSource)) && list.ItemsSource is INotifyCollectionChanged items)
            {
                NotifyCollectionChangedEventHandler reset = null;
                reset = (_, e) =>
                {
                    if (e.Action != NotifyCollectionChangedAction.Reset) return;
                    _scrolledTo.Remove(list);
                    items.CollectionChanged -= reset;
                };
                items.CollectionChanged += reset;
            }
            _scrolledTo.AddOrUpdate(list, Tuple.Create((object)list.ItemsSource, rowNumber));
        }

        /// <summary>Rows that fit in the list's height appear once each, as they would scroll into view.</summary>
        bool AppearRows(ListView list, List<Row> rows)
        {
            // Each item gets ItemAppearing only once until the list's ItemsSource changes. A
            // device's ListView raises it again each time a cell scrolls back into view.
            if (!_appeared.TryGetValue(list, out var seen) || !ReferenceEquals(seen.Item1, list.ItemsSource))
            {
                _appeared.AddOrUpdate(list, seen = Tuple.Create((object)list.ItemsSource, new HashSet<object>()));
            }
            // Rows fit at a fixed 44 units each when RowHeight is unset, and 15 rows fit when the
            // list has no height yet. A device measures its cells instead. Example: a list 400
            // high gives ceil(400/44) = 10 rows. After ScrollTo row 25 (index 24), the code skips
            // max(0, 24+1-10) = 15 rows, so indices 15 to 24 appear.
            var height = list.RowHeight > 0 ? list.RowHeight : 44;
            var fit = list.Height > 0 ? (int)Math.Ceiling(list.Height / height) : 15;
            var any = false;
            var last = _scrolledTo.TryGetValue(list, out var scrolled) && ReferenceEquals(scrolled.Item1, list.ItemsSource) ? rows.FindIndex(r => r.Number == scrolled.Item2) : -1;
            // Group header rows carry Number 0 and never get appearing.
            foreach (var row in rows.Skip(Math.Max(0, last + 1 - fit)).Take(fit).Where(r => r.Number > 0))
            {
                var item = row.Cell.BindingContext;
                if (item == null || !seen.Item2.Add(item))
                    continue;
                any = true;
                Guard(() =>
                {
                    ((ICellController)row.Cell).SendAppearing();
                    // A cell whose Parent is not the list is passed to SendCellAppearing so the
                    // ListView's ItemAppearing fires, as a device's renderer would do.
                    if (row.Cell.Parent != list)
                        list.SendCellAppearing(row.Cell);
                });
            }
            return any;
        }

        /// <summary>The sections now shown (the open side menu, the page on top) with their numbered views.</summary>
        public List<Section> Build()
        {
            var sections = new List<Section>();
            var chain = Chain();
            if (chain.Count == 0)
                return sections;
            // Names are gathered afresh on each build, so a field that now holds a different view
            // names the new one.
            _names = new Dictionary<Element, string>(ReferenceEqualityComparer.Instance);
            var flyout = chain.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            if (flyout != null)
                sections.Add(new Section { Page = Leaf(flyout.Flyout), Menu = true });
            // With a flyout open, the detail page is listed as well only in split mode, where a
            // device would show both side by side.
            if (flyout == null || ((IFlyoutPageController)flyout).ShouldShowSplitMode)
                sections.Add(new Section { Page = Leaf(chain[0]) });
            var number = 0;
            foreach (var section in sections)
            {
                Names(section.Page);
                foreach (var child in ((IElementController)section.Page).LogicalChildren)
                    Walk(child, section.Items, ref number);
            }
            return sections;
        }

        /// <summary>The views inside one element (a list row's view), numbered from 1.</summary>
        public List<Item> ItemsIn(Element root)
        {
            var items = new List<Item>();
            var number = 0;
            if (root != null)
                Walk(root, items, ref number);
            return items;
        }

        void Walk(Element element, List<Item> items, ref int number)
        {
            if (element is Page || element is VisualElement { IsVisible: false })
                return;
            Names(element);
            if (element is ListView { Header: View header })
                Walk(header, items, ref number);
            var item = Describe(element);
            if (item != null)
            {
                item.Number = ++number;
                item.Line = $"#{item.Number} {item.Line}";
                items.Add(item);
            }
            if (element is ListView { Footer: View footer })
                Walk(footer, items, ref number);
            if (element is Layout layout)
                foreach (var child in ((ILayoutController)layout).Children)
                    Walk(child, items, ref number);
        }

        /// <summary>x:Name (kept as StyleId), else the name of the field of the page or view that holds it.</summary>
        void Names(Element owner)
        {
            if (owner.GetType().Assembly == typeof(Element).Assembly || owner is not (Page or ContentView))
                return;
            for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element value)
                        _names.TryAdd(value, field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name);
        }

        string NameOf(Element element) => element.StyleId ?? _names.GetValueOrDefault(element);

        static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        Item Describe(Element element)
        {
            if (element is not View view)
                return null;
            var item = new Item { View = view, Name = NameOf(view) };
            string value;
            switch (view)
            {
                case Label label:
                    item.Kind = "Label";
                    value = item.Text = label.Text ?? label.FormattedText?.ToString();
                    if (string.IsNullOrEmpty(value) && !HasTap(label)) return null;
                    break;
                case Button button:
                    item.Kind = "Button";
                    value = item.Text = button.Text;
                    break;
                case ImageButton imageButton:
                    item.Kind = "ImageButton";
                    value = Source(imageButton.Source);
                    break;
                case InputView input:
                    item.Kind = input is SearchBar ? "SearchBar" : input is Editor ? "Editor" : "Entry";
                    item.Text = input.Text;
                    item.Hint = input.Placeholder;
                    value = input is Entry { IsPassword: true } && !string.IsNullOrEmpty(input.Text) ? new string('*', input.Text.Length) : input.Text;
                    if (input.IsReadOnly) value += " (read-only)";
                    break;
                case Switch toggle:
                    item.Kind = "Switch";
                    value = toggle.IsToggled ? "on" : "off";
                    break;
                case Picker picker:
                    item.Kind = "Picker";
                    item.Hint = picker.Title;
                    item.Text = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
                    value = (item.Text ?? "(none)") + "  (" + string.Join(" | ", picker.Items.Take(12)) + (picker.Items.Count > 12 ? " | ..." : "") + ")";
                    break;
                case DatePicker date:
                    item.Kind = "DatePicker";
                    value = item.Text = date.Date.ToString("yyyy-MM-dd");
                    break;
                case Image image:
                    item.Kind = "Image";
                    value = Source(image.Source);
                    break;
                case WebView web:
                    item.Kind = "WebView";
                    value = web.Source switch
                    {
                        UrlWebViewSource url => url.Url,
                        HtmlWebViewSource html => $"html ({html.Html?.Length ?? 0} chars)",
                        null => "(none)",
                        var other => other.ToString(),
                    };
                    break;
                case FormsWebView forms:
                    item.Kind = "FormsWebView";
                    value = $"{forms.ContentType} {forms.Source}" + (forms.LocalCallbacks.Count > 0 ? "  callbacks: " + string.Join(", ", forms.LocalCallbacks.Keys) : "");
                    var shown = _scriptsShown.GetOrCreateValue(forms);
                    foreach (var script in forms.InjectedScripts.Skip(shown.Value))
                        value += "\n    js: " + (script.Length > 200 ? script.Substring(0, 200) + "..." : script);
                    break;
                case ActivityIndicator busy:
                    if (!busy.IsRunning) return null;
                    item.Kind = "Busy";
                    value = "";
                    break;
                case ListView list:
                    item.Kind = "List";
                    item.Rows = Rows(list);
                    var count = item.Rows.Count(r => r.Number > 0);
                    value = count + (count == 1 ? " row" : " rows") + (list.IsRefreshing ? " (refreshing)" : "");
                    foreach (var row in item.Rows)
                    {
                        var actions = row.Cell.ContextActions.Where(a => !string.IsNullOrEmpty(a.Text)).Select(a => " {" + a.Text + "}");
                        value += row.Number == 0
                            ? $"\n    -- {row.Text} --"
                            : $"\n    {row.Number}. {row.Text}{string.Concat(actions)}" + (list.SelectedItem != null && Equals(list.SelectedItem, row.Cell.BindingContext) ? " (selected)" : "");
                    }
                    break;
                default:
                    if (!HasTap(view)) return null;
                    item.Kind = view.GetType().Name;
                    value = "";
                    break;
            }
            var attributes = (item.Name != null ? $" Name=\"{item.Name}\"" : "")
                + (item.Hint != null ? (item.Kind == "Picker" ? $" title=\"{item.Hint}\"" : $" placeholder=\"{item.Hint}\"") : "");
            var flags = (!view.IsEnabled ? " (disabled)" : "") + (HasTap(view) && view is not Button ? " (tap)" : "");
            var firstBreak = value?.IndexOf('\n') ?? -1;
            item.Line = firstBreak < 0
                ? $"[{item.Kind}{attributes}] {value}{flags}".TrimEnd()
                : $"[{item.Kind}{attributes}] {value.Substring(0, firstBreak)}{flags}{value.Substring(firstBreak)}";
            return item;
        }

        static string Source(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            null => "(none)",
            _ => "(" + source.GetType().Name + ")",
        };

        static List<Row> Rows(ListView list)
        {
            var rows = new List<Row>();
            var templated = (ITemplatedItemsList<Cell>)((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var number = 0;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    if (group.HeaderContent != null)
                        rows.Add(new Row { Group = g, Index = -1, Cell = group.HeaderContent, Text = CellText(group.HeaderContent) });
                    for (var i = 0; i < group.Count; i++)
                        rows.Add(new Row { Number = ++number, Group = g, Index = i, Cell = group[i], Text = CellText(group[i]) });
                }
            }
            else
            {
                for (var i = 0; i < templated.Count; i++)
                    rows.Add(new Row { Number = ++number, Index = i, Cell = templated[i], Text = CellText(templated[i]) });
            }
            return rows;
        }

        static string CellText(Cell cell)
        {
            var parts = new List<string>();
            switch (cell)
            {
                case TextCell text: parts.Add(text.Text); parts.Add(text.Detail); break;
                case SwitchCell toggle: parts.Add(toggle.Text); parts.Add(toggle.On ? "on" : "off"); break;
                case EntryCell entry: parts.Add(entry.Label); parts.Add(entry.Text); break;
                case ViewCell view: Texts(view.View, parts); break;
            }
            var result = string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p)));
            return result.Length > 0 ? result : cell.BindingContext?.ToString() ?? "";
        }

        static void Texts(Element element, List<string> parts)
        {
            if (element == null || element is VisualElement { IsVisible: false })
                return;
            switch (element)
            {
                case Label label: parts.Add(label.Text ?? label.FormattedText?.ToString()); break;
                case Button button: parts.Add(button.Text); break;
                case InputView input: parts.Add(input.Text); break;
                case Switch toggle: parts.Add(toggle.IsToggled ? "on" : "off"); break;
                case Layout layout:
                    foreach (var child in ((ILayoutController)layout).Children)
                        Texts(child, parts);
                    break;
            }
        }

        static string PagePath(Page page)
        {
            var names = new List<string>();
            for (Element e = page; e is Page; e = e.Parent)
                names.Insert(0, e.GetType().Name);
            return string.Join(" > ", names);
        }

        public string Render(string error)
        {
            var text = new StringBuilder();
            if (error != null)
                text.AppendLine("! " + error);
            var sections = Build();
            if (sections.Count == 0)
                text.AppendLine("== (no page) ==");
            var modal = _session.App?.MainPage?.Navigation.ModalStack.Count > 0;
            foreach (var section in sections)
            {
                var page = section.Page;
                text.AppendLine($"== {(section.Menu ? "menu: " : "")}{page.GetType().Name} \"{page.Title}\"{(modal ? " (modal)" : "")}{(page.IsBusy ? " (busy)" : "")} ==");
                text.AppendLine("pages: " + PagePath(page));
                if (!section.Menu)
                {
                    var toolbar = new List<ToolbarItem>();
                    for (Element e = page; e is Page p; e = e.Parent)
                        toolbar.InsertRange(0, p.ToolbarItems);
                    if (toolbar.Count > 0)
                        text.AppendLine("toolbar: " + string.Join(" ", toolbar.Select(t => $"[{t.Text}{(t.IsEnabled ? "" : " (disabled)")}]")));
                }
                foreach (var item in section.Items)
                    text.AppendLine(item.Line);
            }
            foreach (var forms in sections.SelectMany(s => s.Items).Select(i => i.View).OfType<FormsWebView>())
                _scriptsShown.GetOrCreateValue(forms).Value = forms.InjectedScripts.Count;

            foreach (var dialog in _session.Dialogs.Open)
            {
                text.AppendLine($"-- {dialog.Kind}: \"{dialog.Title}\" --");
                if (!string.IsNullOrEmpty(dialog.Message))
                    text.AppendLine(dialog.Message);
                if (dialog.Kind == "prompt")
                    text.AppendLine($"input: \"{dialog.Placeholder}\"");
                if (dialog.Kind == "login")
                    text.AppendLine("input: user, password");
                text.AppendLine("buttons: " + string.Join(" ", dialog.Buttons.Select(b => $"[{b}]")));
            }
            lock (_session.ToastList)
            {
                foreach (var toast in _session.ToastList.Skip(_toastsShown))
                    text.AppendLine($"-- toast {toast.Type}: {(toast.Title != toast.Type && !string.IsNullOrEmpty(toast.Title) ? toast.Title + ": " : "")}{toast.Description}");
                _toastsShown = _session.ToastList.Count;
            }
            lock (_session.Notices)
            {
                foreach (var notice in _session.Notices.Skip(_noticesShown))
                    text.AppendLine("-- " + notice);
                _noticesShown = _session.Notices.Count;
            }
            if (ZXing.Mobile.MobileBarcodeScanner.NextCode != null)
                text.AppendLine("-- next scan: " + ZXing.Mobile.MobileBarcodeScanner.NextCode);
            if (Plugin.Media.CrossMedia.Current.NextPhotoPath != null)
                text.AppendLine("-- next photo: " + Plugin.Media.CrossMedia.Current.NextPhotoPath);
            lock (_session.ErrorList)
            {
                foreach (var e in _session.ErrorList.Skip(_errorsShown))
                    text.AppendLine($"!! {e.GetType().Name}: {e.Message}" + (e.TargetSite != null ? $" (at {e.TargetSite.DeclaringType?.Name}.{e.TargetSite.Name})" : ""));
                _errorsShown = _session.ErrorList.Count;
            }
            return text.ToString();
        }
    }
}
