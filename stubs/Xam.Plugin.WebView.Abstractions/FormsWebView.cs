// Stand-in for the Xam.Plugin.WebView package. No page is rendered: the view keeps its Source, the callbacks
// that the app registers (so the platform host can call them as the page's script would) and the script
// that the app injects, and it reports navigation and loading as done once the code that set a Source has run.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions.Enumerations
{
    public enum WebViewContentType
    {
        Internet,
        LocalFile,
        StringData
    }
}

namespace Xam.Plugin.WebView.Abstractions
{
    public class FormsWebView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView), null, propertyChanged: OnSourceChanged);

        public static readonly BindableProperty ContentTypeProperty =
            BindableProperty.Create(nameof(ContentType), typeof(WebViewContentType), typeof(FormsWebView), WebViewContentType.Internet);

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public WebViewContentType ContentType
        {
            get { return (WebViewContentType)GetValue(ContentTypeProperty); }
            set { SetValue(ContentTypeProperty, value); }
        }

        public Dictionary<string, Action<string>> LocalCallbacks { get; } = new Dictionary<string, Action<string>>();

        public List<string> InjectedScripts { get; } = new List<string>();

        public event EventHandler<string> OnNavigationCompleted;

        public event EventHandler OnContentLoaded;

        public void AddLocalCallback(string name, Action<string> callback)
        {
            LocalCallbacks[name] = callback;
        }

        public Task<string> InjectJavascriptAsync(string script)
        {
            InjectedScripts.Add(script);
            return Task.FromResult(string.Empty);
        }

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (FormsWebView)bindable;
            if (newValue == null)
                return;
            // As on a device, the page finishes loading after the code that set the Source has run.
            Device.BeginInvokeOnMainThread(() =>
            {
                view.OnNavigationCompleted?.Invoke(view, (string)newValue);
                view.OnContentLoaded?.Invoke(view, EventArgs.Empty);
            });
        }
    }
}
