// Stands in for the phone platform's touch screen and outside events: the commands a user gives, each done
// on the main thread as a tap, a keystroke, a back press, a dialog answer, a push notification or a scan would be.
using System.Globalization;
using System.Text.Json;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;

namespace BraneTro.Host
{
    sealed class CommandError : Exception
    {
        public CommandError(string message) : base(message) { }
    }

    /// <summary>Reads a command line word by word; a word may be "quoted".</summary>
    sealed class Reader
    {
        readonly string _text;
        int _at;

        public Reader(string text) => _text = text ?? "";

        public int Position { get => _at; set => _at = value; }

        void Skip()
        {
            while (_at < _text.Length && char.IsWhiteSpace(_text[_at])) _at++;
        }

        public bool AtEnd { get { Skip(); return _at >= _text.Length; } }

        public string Next()
        {
            Skip();
            if (_at >= _text.Length) return null;
            var start = _at;
            if (_text[_at] == '"')
            {
                var end = _text.IndexOf('"', _at + 1);
                if (end < 0) end = _text.Length;
                _at = Math.Min(end + 1, _text.Length);
                return _text.Substring(start + 1, end - start - 1);
            }
            while (_at < _text.Length && !char.IsWhiteSpace(_text[_at])) _at++;
            return _text.Substring(start, _at - start);
        }

        public string Rest()
        {
            Skip();
            var rest = _text.Substring(_at).TrimEnd();
            _at = _text.Length;
            return rest.Length >= 2 && rest[0] == '"' && rest[rest.Length - 1] == '"' ? rest.Substring(1, rest.Length - 2) : rest;
        }
    }

    static class Commands
    {
        public const string List = "screen, tap, type, pick, date, row, scroll, in, action, menu, back, answer, web, push, scan, photo, quit";

        /// <summary>Runs one command on the main thread; a CommandError says why it could not be done.</summary>
        public static void Execute(HostSession session, Screen screen, string line)
        {
            var reader = new Reader(line);
            var verb = reader.Next()?.ToLowerInvariant();
            var items = verb == null || verb == "screen" || verb == "quit" ? null : screen.Build().SelectMany(s => s.Items).ToList();
            switch (verb)
            {
                case null:
                case "screen":
                    break;
                case "quit":
                    session.QuitRequested = true;
                    break;
                case "tap":
                    Tap(screen, items, reader.Rest());
                    break;
                case "type":
                    TypeInto(Find(items, reader.Next(), i => i.View is InputView, "entry, editor or search bar"), reader.Rest());
                    break;
                case "pick":
                    Pick(Find(items, reader.Next(), i => i.View is Picker, "picker"), reader.Rest());
                    break;
                case "date":
                    SetDate(Find(items, reader.Next(), i => i.View is DatePicker, "date picker"), reader.Rest());
                    break;
                case "row":
                    TapRow(items, reader);
                    break;
                case "scroll":
                    Scroll(screen, items, reader);
                    break;
                case "in":
                    InRow(screen, items, reader);
                    break;
                case "action":
                    RowAction(items, reader);
                    break;
                case "menu":
                    Menu(screen, reader.Rest());
                    break;
                case "back":
                    Back(session, screen);
                    break;
                case "answer":
                    Answer(session, reader);
                    break;
                case "web":
                    Web(items, reader);
                    break;
                case "push":
                    Push(reader);
                    break;
                case "scan":
                    ZXing.Mobile.MobileBarcodeScanner.NextCode = Required(reader.Rest(), "say the code the next scan reads");
                    break;
                case "photo":
                    var path = Path.GetFullPath(Required(reader.Rest(), "say the image file the next photo gives"));
                    if (!File.Exists(path)) throw new CommandError($"no file {path}");
                    Plugin.Media.CrossMedia.Current.NextPhotoPath = path;
                    break;
                default:
                    throw new CommandError($"unknown command \"{verb}\"; commands: {List}");
            }
        }

        static string Required(string value, string message) => string.IsNullOrEmpty(value) ? throw new CommandError(message) : value;

        static bool Number(string text, out int number) => int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase);

        static bool Has(string a, string b) => a != null && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>A view by its number, x:Name, text, placeholder or title.</summary>
        static Item Find(List<Item> items, string target, Func<Item, bool> accept, string what)
        {
            if (string.IsNullOrEmpty(target)) throw new CommandError($"say which {what}");
            if (Number(target.TrimStart('#'), out var number) && items.FirstOrDefault(i => i.Number == number) is Item numbered)
                return accept(numbered) ? numbered : throw new CommandError($"#{number} is not a {what}");
            var candidates = items.Where(accept).ToList();
            var tests = new Func<Item, bool>[]
            {
                i => i.Name == target, i => i.Text == target, i => i.Hint == target,
                i => Same(i.Name, target) || Same(i.Text, target) || Same(i.Hint, target),
                i => Has(i.Text, target) || Has(i.Hint, target),
            };
            foreach (var test in tests)
                if (candidates.FirstOrDefault(test) is Item found)
                    return found;
            throw new CommandError($"no {what} \"{target}\" on the screen");
        }

        static void Enabled(Item item)
        {
            if (!item.View.IsEnabled) throw new CommandError($"#{item.Number} {item.Kind} is disabled");
        }

        static View TapOwner(Element element)
        {
            for (; element is View view; element = element.Parent)
                if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return view;
            return null;
        }

        static void Tap(Screen screen, List<Item> items, string target)
        {
            var page = screen?.Top();
            for (Element e = page; e is Page p && !string.IsNullOrEmpty(target); e = e.Parent)
            {
                if (p.ToolbarItems.FirstOrDefault(t => Same(t.Text, target)) is ToolbarItem tool)
                {
                    if (!tool.IsEnabled) throw new CommandError($"toolbar item {tool.Text} is disabled");
                    ((IMenuItemController)tool).Activate();
                    return;
                }
            }
            TapItem(Find(items, target, i => i.View is Button or ImageButton or Switch || TapOwner(i.View) != null, "button, switch or tappable view"));
        }

        static void TapItem(Item item)
        {
            Enabled(item);
            switch (item.View)
            {
                case Button or ImageButton:
                    var button = (IButtonController)item.View;
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                default:
                    var owner = TapOwner(item.View);
                    foreach (var tap in owner.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(owner);
                    break;
            }
        }

        static void TypeInto(Item item, string text)
        {
            Enabled(item);
            var input = (InputView)item.View;
            if (input.IsReadOnly) throw new CommandError($"#{item.Number} {item.Kind} is read-only");
            // All of the text arrives in one change, and the entry's or editor's Completed, or the
            // search bar's search button, is always raised after it. On a device the text changes
            // key by key, and these events come only when the user finishes input or presses
            // search.
            input.Text = text;
            switch (input)
            {
                case Entry entry: ((IEntryController)entry).SendCompleted(); break;
                case Editor editor: ((IEditorController)editor).SendCompleted(); break;
                case SearchBar search: ((ISearchBarController)search).OnSearchButtonPressed(); break;
            }
        }

        static void Pick(Item item, string choice)
        {
            Enabled(item);
            var picker = (Picker)item.View;
            Required(choice, "say which choice");
            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(c => c == choice) ?? picker.Items.FirstOrDefault(c => Same(c, choice)));
            if (index < 0 && Number(choice, out var number) && number >= 1 && number <= picker.Items.Count)
                index = number - 1;
            if (index < 0)
                index = picker.Items.IndexOf(picker.Items.FirstOrDefault(c => Has(c, choice)));
            if (index < 0) throw new CommandError($"the picker has no choice \"{choice}\"");
            // A device's picker takes focus while its list is open and loses it when the choice is made.
            ((IVisualElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            picker.SelectedIndex = index;
            ((IVisualElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        static void SetDate(Item item, string text)
        {
            Enabled(item);
            if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                throw new CommandError($"give the date as yyyy-MM-dd, not \"{text}\"");
            ((DatePicker)item.View).Date = date;
        }

        /// <summary>An optional list (when more words follow) and a row by its number or text.</summary>
        static (ListView List, Row Row) FindRow(List<Item> items, Reader reader, bool byNumberOnly)
        {
            var lists = items.Where(i => i.Rows != null).ToList();
            if (lists.Count == 0) throw new CommandError("no list on the screen");
            var start = reader.Position;
            var first = reader.Next();
            if (!reader.AtEnd && (!byNumberOnly || !Number(first, out _)))
            {
                try { lists = new List<Item> { Find(lists, first, _ => true, "list") }; }
                catch (CommandError) { reader.Position = start; }
            }
            else
                reader.Position = start;
            var spec = Required(byNumberOnly ? reader.Next() : reader.Rest(), "say which row");
            var rows = lists.SelectMany(l => l.Rows.Where(r => r.Number > 0).Select(r => (List: (ListView)l.View, Row: r))).ToList();
            if (Number(spec, out var number))
                return rows.FirstOrDefault(r => r.Row.Number == number) is var n && n.Row != null ? n : throw new CommandError($"no row {number}");
            if (byNumberOnly) throw new CommandError($"say the row's number, not \"{spec}\"");
            var found = rows.FirstOrDefault(r => Same(r.Row.Text, spec));
            if (found.Row == null) found = rows.FirstOrDefault(r => Has(r.Row.Text, spec));
            return found.Row != null ? found : throw new CommandError($"no row \"{spec}\"");
        }

        static void TapRow(ListView list, Row row)
        {
            if (!list.IsEnabled) throw new CommandError("the list is disabled");
            list.NotifyRowTapped(row.Group, row.Index, row.Cell, false);
        }

        static void TapRow(List<Item> items, Reader reader)
        {
            var (list, row) = FindRow(items, reader, byNumberOnly: false);
            TapRow(list, row);
        }

        /// <summary>tap or type on a view inside a list row: in [<list>] <row> tap|type <target> [<text>].</summary>
        static void InRow(Screen screen, List<Item> items, Reader reader)
        {
            var (_, row) = FindRow(items, reader, byNumberOnly: true);
            var inner = screen.ItemsIn(row.Cell is ViewCell cell ? cell.View : null);
            switch (reader.Next()?.ToLowerInvariant())
            {
                case "tap":
                    Tap(null, inner, reader.Rest());
                    break;
                case "type":
                    TypeInto(Find(inner, reader.Next(), i => i.View is InputView, "entry, editor or search bar"), reader.Rest());
                    break;
                case "pick":
                    Pick(Find(inner, reader.Next(), i => i.View is Picker, "picker"), reader.Rest());
                    break;
                default:
                    throw new CommandError("in [<list>] <row> tap <target> | type <target> <text> | pick <picker> <choice>");
            }
        }

        /// <summary>Scrolls a list until the given row (a number, or end) is the last one shown.</summary>
        static void Scroll(Screen screen, List<Item> items, Reader reader)
        {
            var lists = items.Where(i => i.Rows != null).ToList();
            if (lists.Count == 0) throw new CommandError("no list on the screen");
            var first = Required(reader.Next(), "say which row: a number or end");
            var rest = reader.Rest();
            var list = rest.Length > 0 ? Find(lists, first, _ => true, "list") : lists[0];
            var spec = rest.Length > 0 ? rest : first;
            var rows = list.Rows.Where(r => r.Number > 0).ToList();
            var row = Same(spec, "end") ? rows.LastOrDefault() : Number(spec, out var number) ? rows.FirstOrDefault(r => r.Number == number) : null;
            if (row == null) throw new CommandError($"no row \"{spec}\"");
            screen.ScrollTo((ListView)list.View, row.Number);
        }

        static void RowAction(List<Item> items, Reader reader)
        {
            var (_, row) = FindRow(items, reader, byNumberOnly: true);
            var name = reader.Rest();
            // Context actions are activated here with no long press or swipe to reveal them first,
            // unlike a device, where a row's actions only appear after that gesture.
            var actions = row.Cell.ContextActions;
            var action = string.IsNullOrEmpty(name) && actions.Count == 1 ? actions[0]
                : actions.FirstOrDefault(a => Same(a.Text, name)) ?? actions.FirstOrDefault(a => Has(a.Text, name ?? ""));
            // A button drawn in the row itself, when no context action has that name.
            if (action == null && !string.IsNullOrEmpty(name) && row.Cell is ViewCell { View: View cellView }
                && Buttons(cellView).FirstOrDefault(b => Same(b.Text, name)) is Button rowButton)
            {
                if (!rowButton.IsEnabled) throw new CommandError($"button {rowButton.Text} is disabled");
                var controller = (IButtonController)rowButton;
                controller.SendPressed();
                controller.SendReleased();
                controller.SendClicked();
                return;
            }
            if (action == null)
                throw new CommandError($"row {row.Number} has no action \"{name}\"" + (actions.Count > 0 ? "; it has: " + string.Join(", ", actions.Select(a => a.Text)) : ""));
            if (!action.IsEnabled) throw new CommandError($"action {action.Text} is disabled");
            ((IMenuItemController)action).Activate();
        }

        static IEnumerable<Button> Buttons(Element element) =>
            element is VisualElement { IsVisible: false } ? Enumerable.Empty<Button>()
            : element is Button button ? new[] { button }
            : element is Layout layout ? ((ILayoutController)layout).Children.SelectMany(Buttons)
            : Enumerable.Empty<Button>();

        static void Menu(Screen screen, string choice)
        {
            var flyout = screen.Flyout() ?? throw new CommandError("this page has no side menu");
            if (!flyout.IsPresented)
                flyout.IsPresented = true;
            if (string.IsNullOrEmpty(choice))
                return;
            var menu = screen.Build().FirstOrDefault(s => s.Menu) ?? throw new CommandError("the side menu did not open");
            var (list, row) = FindRow(menu.Items, new Reader(choice), byNumberOnly: false);
            TapRow(list, row);
        }

        static void Back(HostSession session, Screen screen)
        {
            var flyout = screen.Flyout();
            if (flyout != null && flyout.IsPresented && !((IFlyoutPageController)flyout).ShouldShowSplitMode)
            {
                flyout.IsPresented = false;
                return;
            }
            var main = session.App.MainPage;
            var modals = main.Navigation.ModalStack;
            var root = modals.Count > 0 ? modals[modals.Count - 1] : main;
            if (!root.SendBackButtonPressed())
                session.Notices.Add("back: nothing to go back to (a device would leave the app)");
        }

        static void Answer(HostSession session, Reader reader)
        {
            var dialog = session.Dialogs.Open.LastOrDefault() ?? throw new CommandError("no dialog is open");
            var word = Required(reader.Next(), "say which button: ok, cancel, a button's text or number");
            var button = dialog.Buttons.FirstOrDefault(b => Same(b, word));
            if (button == null && Same("ok", word))
                button = dialog.Ok ?? dialog.Buttons.FirstOrDefault(b => b != dialog.Cancel) ?? dialog.Buttons.FirstOrDefault();
            if (button == null && Same("cancel", word))
                button = dialog.Cancel ?? throw new CommandError("this dialog has no cancel button");
            if (button == null && Number(word, out var number) && number >= 1 && number <= dialog.Buttons.Count)
                button = dialog.Buttons[number - 1];
            if (button == null) throw new CommandError($"the dialog has no button \"{word}\"; it has: {string.Join(", ", dialog.Buttons)}");
            string text = null, password = null;
            if (dialog.Kind == "login")
            {
                text = reader.Next();
                password = reader.Next();
            }
            else
            {
                text = reader.Rest();
                if (text.Length == 0) text = null;
            }
            dialog.Answer(button, text, password);
        }

        static void Web(List<Item> items, Reader reader)
        {
            var webs = items.Where(i => i.View is FormsWebView).ToList();
            if (webs.Count == 0) throw new CommandError("no FormsWebView on the screen");
            var first = Required(reader.Next(), "say which callback");
            var owner = webs.FirstOrDefault(w => ((FormsWebView)w.View).LocalCallbacks.ContainsKey(first));
            var callback = first;
            if (owner == null)
            {
                try { owner = Find(webs, first, _ => true, "web view"); }
                catch (CommandError) { throw new CommandError($"no callback \"{first}\"; the web view has: {string.Join(", ", webs.SelectMany(w => ((FormsWebView)w.View).LocalCallbacks.Keys))}"); }
                callback = Required(reader.Next(), "say which callback");
            }
            var web = (FormsWebView)owner.View;
            if (!web.LocalCallbacks.TryGetValue(callback, out var action))
                throw new CommandError($"the web view has no callback \"{callback}\"; it has: {string.Join(", ", web.LocalCallbacks.Keys)}");
            // The callback is called directly, with the rest of the command line as its argument.
            // No page or script runs, unlike a device, where the web view's page calls these
            // callbacks from its JavaScript.
            action(reader.Rest());
        }

        static void Push(Reader reader)
        {
            var kind = reader.Next()?.ToLowerInvariant();
            if (kind != "received" && kind != "opened")
                throw new CommandError("push received|opened [{json additional data}] [body]");
            var rest = reader.Rest();
            Dictionary<string, object> data = null;
            if (rest.StartsWith("{"))
            {
                var end = JsonEnd(rest);
                using (var json = JsonDocument.Parse(rest.Substring(0, end)))
                    data = json.RootElement.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value));
                rest = rest.Substring(end).Trim();
            }
            // Only the body and the additional data are set. The notification's other fields keep
            // their defaults, unlike a notification a device receives, which the OneSignal SDK
            // fills from what the service sent.
            var notification = new OSNotification { payload = new OSNotificationPayload { body = rest, additionalData = data } };
            if (kind == "received")
                (OneSignal.Current.NotificationReceived ?? throw new CommandError("the app set no handler for received notifications"))(notification);
            else
                (OneSignal.Current.NotificationOpened ?? throw new CommandError("the app set no handler for opened notifications"))(new OSNotificationOpenedResult { notification = notification });
        }

        static int JsonEnd(string text)
        {
            int depth = 0;
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted) { if (c == '\\') i++; else if (c == '"') quoted = false; }
                else if (c == '"') quoted = true;
                else if (c == '{') depth++;
                else if (c == '}' && --depth == 0) return i + 1;
            }
            throw new CommandError("the additional data is not a whole JSON object");
        }

        static object Value(JsonElement value) => value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => value.TryGetInt64(out var whole) ? (object)whole : value.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            _ => value.GetRawText(),
        };
    }
}
