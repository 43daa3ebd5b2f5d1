// Stand-in for the Acr.UserDialogs package: the dialogs the app opens. The platform host installs the
// implementation that shows them and takes the user's answer.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        IDisposable Prompt(PromptConfig config);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null);
        IDisposable Login(LoginConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsCancellable { get; set; }
        public Action<PromptResult> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public class LoginConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Action<LoginResult> OnAction { get; set; }
    }

    public class LoginResult
    {
        public LoginResult(bool ok, string loginText, string password)
        {
            Ok = ok;
            LoginText = loginText;
            Password = password;
        }

        public bool Ok { get; }
        public string LoginText { get; }
        public string Password { get; }
    }
}
