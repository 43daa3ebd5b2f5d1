/*
 * Shows the About page with the app's version text, then raises an InvalidOperationException and
 * catches it on each construction, so the catch path calls NewMethod, which sends an analytics
 * record of the page visit.
 */
using System;
using Xamarin.Forms;
using BraneTro.Service.Interface;
using BraneTro.Service;
using BraneTro.Models;
using BraneTro.Repositories;
using Microsoft.AppCenter.Crashes;
using System.Net.Http;

namespace BraneTro.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent because VersionLabel only exists once the XAML has
            // been loaded.
            VersionLabel.Text = "Version: " + DependencyService.Get<IVersionNumber>().GetVersionNumber();
            try
            {
                ThrowException(); ; //Test
            }
            catch (Exception e)
            {
                NewMethod(e);
            }
        }
        private void ThrowException()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The exception passed in is not read; only fixed arguments go to SendAnalytics.
        /// </summary>
        private static void NewMethod(Exception e)
        {
            SendEmailRepository.SendAnalytics(1, "About page visited", "NewMethod");
        }
    }
}
