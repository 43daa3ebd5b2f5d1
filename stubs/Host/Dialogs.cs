// Stands in for the phone platform's dialogs and toasts: Acr.UserDialogs, Xamarin.Forms' DisplayAlert,
// DisplayActionSheet and DisplayPromptAsync, and the toast notificator. Each dialog stays open on the screen
// until the user answers it with a command.
using Acr.UserDialogs;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BraneTro.Host
{
    /// <summary>An open dialog: kind is alert, confirm, prompt, actions or login.</summary>
    public sealed class HostDialog
    {
        internal HostDialog(string kind, string title, string message, string ok, string cancel, IEnumerable<string> buttons)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Ok = ok;
            Cancel = cancel;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string Ok { get; }
        public string Cancel { get; }
        public IReadOnlyList<string> Buttons { get; }
        public string Placeholder { get; internal set; }

        /// <summary>Called with the button pressed and what was typed (prompt: text; login: user and password).</summary>
        internal Action<string, string, string> Answer;
    }

    public sealed class HostToast
    {
        public string Type { get; init; }
        public string Title { get; init; }
        public string Description { get; init; }
        internal DateTime Until { get; init; }
    }

    sealed class ToastNotificator : IToastNotificator
    {
        readonly List<HostToast> _toasts;

        public ToastNotificator(List<HostToast> toasts) => _toasts = toasts;

        /// <summary>
        /// Completes at once with false and ignores context and clickable, whereas the plugin's
        /// task ends only when the toast closes and gives true if it was tapped.
        /// </summary>
        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            lock (_toasts) _toasts.Add(new HostToast { Type = type.ToString(), Title = title, Description = description, Until = DateTime.UtcNow + duration });
            return Task.FromResult(false);
        }
    }

    sealed class Dialogs : IUserDialogs
    {
        readonly List<HostDialog> _open = new List<HostDialog>();
        static bool _subscribed;
        static readonly object Subscriber = new object();

        public IReadOnlyList<HostDialog> Open { get { lock (_open) return _open.ToList(); } }

        /// <summary>Page.DisplayAlert and friends reach the platform as MessagingCenter messages.</summary>
        public static void SubscribeForms()
        {
            if (_subscribed) return;
            _subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, a) => HostSession.Current?.Dialogs.Show(
                new HostDialog(a.Accept == null ? "alert" : "confirm", a.Title, a.Message, a.Accept, a.Cancel, new[] { a.Accept, a.Cancel }),
                (button, text, _) => a.SetResult(button != null && button == a.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, a) => HostSession.Current?.Dialogs.Show(
                new HostDialog("actions", a.Title, null, null, a.Cancel, (a.Buttons ?? Enumerable.Empty<string>()).Append(a.Destruction).Append(a.Cancel)),
                (button, text, _) => a.SetResult(button)));
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, a) => HostSession.Current?.Dialogs.Show(
                new HostDialog("prompt", a.Title, a.Message, a.Accept, a.Cancel, new[] { a.Accept, a.Cancel }) { Placeholder = a.Placeholder },
                (button, text, _) => a.SetResult(button == a.Accept ? text ?? a.InitialValue ?? "" : null)));
        }

        HostDialog Show(HostDialog dialog, Action<string, string, string> answer)
        {
            dialog.Answer = (button, text, password) =>
            {
                Close(dialog);
                answer(button, text, password);
            };
            lock (_open) _open.Add(dialog);
            return dialog;
        }

        void Close(HostDialog dialog)
        {
            lock (_open) _open.Remove(dialog);
        }

        IDisposable Closer(HostDialog dialog) => new Disposer(() => Close(dialog));

        static TaskCompletionSource<T> Source<T>(CancellationToken? token, Action onCancel)
        {
            var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            token?.Register(() => { onCancel(); source.TrySetCanceled(); });
            return source;
        }

        public IDisposable Alert(string message, string title = null, string okText = null) =>
            Closer(Show(new HostDialog("alert", title, message, okText ?? "OK", null, new[] { okText ?? "OK" }), (b, t, p) => { }));

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            HostDialog dialog = null;
            var source = Source<bool>(cancelToken, () => Close(dialog));
            dialog = Show(new HostDialog("alert", title, message, okText ?? "OK", null, new[] { okText ?? "OK" }), (b, t, p) => source.TrySetResult(true));
            return source.Task;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            HostDialog dialog = null;
            var source = Source<bool>(cancelToken, () => Close(dialog));
            okText ??= "OK";
            cancelText ??= "Cancel";
            dialog = Show(new HostDialog("confirm", title, message, okText, cancelText, new[] { okText, cancelText }), (b, t, p) => source.TrySetResult(b == okText));
            return source.Task;
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            HostDialog dialog = null;
            var source = Source<string>(cancelToken, () => Close(dialog));
            dialog = Show(new HostDialog("actions", title, null, null, cancel, (buttons ?? new string[0]).Append(destructive).Append(cancel)), (b, t, p) => source.TrySetResult(b));
            return source.Task;
        }

        /// <summary>
        /// Unlike Acr.UserDialogs, which shows the config's Placeholder and starting Text in the
        /// field, this stub passes neither on, so an OK with nothing typed gives an empty string.
        /// </summary>
        public IDisposable Prompt(PromptConfig config)
        {
            var ok = config.OkText ?? "OK";
            var cancel = config.CancelText ?? "Cancel";
            return Closer(Show(new HostDialog("prompt", config.Title, config.Message, ok, cancel, new[] { ok, cancel }),
                (b, t, p) => config.OnAction?.Invoke(new PromptResult(b == ok, b == ok ? t ?? "" : null))));
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var source = new TaskCompletionSource<PromptResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            Prompt(new PromptConfig { Message = message, Title = title, OkText = okText, CancelText = cancelText, OnAction = r => source.TrySetResult(r) });
            return source.Task;
        }

        /// <summary>
        /// The buttons are always labelled OK and Cancel, and the config's OkText and CancelText
        /// are ignored; Acr.UserDialogs shows those texts when they are set.
        /// </summary>
        public IDisposable Login(LoginConfig config) =>
            Closer(Show(new HostDialog("login", config.Title, config.Message, "OK", "Cancel", new[] { "OK", "Cancel" }),
                (b, user, password) => config.OnAction?.Invoke(new Acr.UserDialogs.LoginResult(b == "OK", user ?? "", password ?? ""))));

        sealed class Disposer : IDisposable
        {
            readonly Action _action;
            public Disposer(Action action) => _action = action;
            public void Dispose() => _action();
        }
    }
}
