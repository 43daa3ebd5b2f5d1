/*
 * Shows a page made of a single web view that, each time the page appears, loads the dashboard
 * address with the locally stored token appended to the end.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;

using BraneTro.Service;

namespace BraneTro.Views
{
    public class Dashboard : ContentPage
    {
        public Dashboard()
        {
            // The web view is created once here, and OnAppearing relies on Content still being
            // this WebView when it casts it.
            Content = new WebView();
        }

        protected override void OnAppearing()
        {
            // The token is joined onto the base address by plain string concatenation, with no
            // separator or encoding added.
            String url = WebEndpoint.DashboardURL + LocalData.Token;   
            (Content as WebView).Source = url;
            
            (Content as WebView).Navigated += Handle_Navigated;
            object crashed = new object();
            Application.Current.Properties.TryGetValue("Crashed", out crashed);
        }

        void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }
	}
}
