/*
 * Code-behind for the log-in page: a click disables the button, starts a timed spinner and calls
 * AccountRepository.Login with success and failure callbacks. On success it preloads data and then
 * routes. On failure it shows the message on the page. The shared _loggingIn flag ends the
 * spinner, whose timer checks it on each tick.
 */
using System;
using BraneTro.Service;
using Routing = BraneTro.Service.Routing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private bool _loggingIn;

        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Errors show on the page itself: Toaster does not toast while this page is the main page.
        /// </summary>
        private async void OnLoginClicked(object sender, EventArgs e)
        {
            ErrorLabel.IsVisible = false;
            LoginButton.IsEnabled = false;
            ShowSpinner();

            await AccountRepository.Login(UsernameEntry.Text, PasswordEntry.Text,
                async success =>
                {
                    await App.PreLoadData();
                    // Cleared only after PreLoadData, so the spinner keeps running through the
                    // data load.
                    _loggingIn = false;
                    await Routing.OpenPageOrLogin();
                },
                failure => Device.BeginInvokeOnMainThread(() =>
                {
                    _loggingIn = false;
                    LoginButton.IsEnabled = true;
                    ErrorLabel.Text = failure;
                    ErrorLabel.IsVisible = true;
                }));
        }

        /// <summary>
        /// Cycles through the brand's Spinner frames until the log-in ends.
        /// </summary>
        private void ShowSpinner()
        {
            // Without a string-array Spinner resource, the image still shows but its source never
            // changes.
            var frames = Application.Current.Resources["Spinner"] as string[];
            var frame = 0;
            _loggingIn = true;
            SpinnerImage.IsVisible = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(150), () =>
            {
                SpinnerImage.IsVisible = _loggingIn;
                // The modulo loops the frames: with 8 frames, the ninth tick shows frame 0 again.
                if (_loggingIn && frames != null)
                    SpinnerImage.Source = frames[frame++ % frames.Length];
                // Returning false stops the timer for good.
                return _loggingIn;
            });
        }
    }
}
