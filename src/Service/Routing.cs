/*
 * Decides which page the app shows. Register stores the application and master page, then routes
 * to the default page. OpenPageOrLogin sends the user to the login page when the token or password
 * is missing and otherwise shows the master page. OpenPage maps a LORRIRIAPage value to a new
 * page, and most pages are placed as the master page's detail by OpenNavigationPage on the main
 * thread. _nav tracks that navigation page so SetRootPageForRefresh can flag its root for reload,
 * while Login replaces the application's main page outright.
 */
using BraneTro.Models.UI;
using BraneTro.Views;
using BraneTro.Views.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneTro.Service
{
    public class Routing
    {
        /// <summary>
        /// Set by Register. OpenNavigationPage and OpenPageOrLogin dereference it, so Register must
        /// run before any routing.
        /// </summary>
        public static MasterPage _masterPage;
        /// <summary>
        /// Current detail navigation page. It is cleared at the start of each OpenPage and assigned
        /// again on the main thread.
        /// </summary>
        static NavigationPage _nav;

        static Application _application;
        public static NavigationPage NavPage {
            get {
                return _nav;
            }
        }
        public static async Task Register(MasterPage masterPage, Application appplication)
        {
            _application = appplication;
            _masterPage = masterPage;
            // Default resolves to the dashboard in OpenPage once the login check passes.
            await OpenPageOrLogin(LORRIRIAPage.Default);
        }

        private Routing() {
        }

        /// <summary>
        /// Being async void, callers cannot await it, so the page switch, and for Logout the token
        /// removal, can finish after the caller has returned.
        /// </summary>
        public static async void OpenPage(LORRIRIAPage? page)
        {
            _nav = null;
            Toaster.Log("Open Page");
            // Null and Default both resolve to the dashboard. For example, OpenPageOrLogin() with
            // no argument arrives here as Default and opens Dashboard.
            if (!page.HasValue || page == LORRIRIAPage.Default)
            {
                page = LORRIRIAPage.Dashboard;
            }

            switch (page)
            {
                case LORRIRIAPage.About:
                    OpenNavigationPage(new AboutPage());
                    break;
                case LORRIRIAPage.Settings:
                    break;
                case LORRIRIAPage.Invoice:
                    OpenNavigationPage(new PurchaseInvoiceList());

                    break;
                case LORRIRIAPage.StockOrder:
                    OpenNavigationPage(new StockOrderList());

                    break;
                case LORRIRIAPage.StockTake:
                    OpenNavigationPage(new StockTakeList());
                    break;
                case LORRIRIAPage.StockReceive:
                    OpenNavigationPage(new StockReceiveList());
                    break;
                case LORRIRIAPage.Wastage:
                    OpenNavigationPage(new WastageList());
                    break;
                case LORRIRIAPage.RecipeBook:
                    Toaster.Log("About To create a page");
                    var page1 = new RecipeBook();
                    // RecipeBook is the one page given its view model here before it is wrapped.
                    page1.BindingContext = new ViewModels.RecipeBookViewModel();
                    Toaster.Log("Page created");
                    OpenNavigationPage(page1);

                    break;
                case LORRIRIAPage.OutletHierarchy:
                    OpenNavigationPage(new NewOutletTree());
                    break;
                case LORRIRIAPage.Dashboard:
                    OpenNavigationPage(new Dashboard());
                    break;
                case LORRIRIAPage.Login:
                    // Login bypasses the master page and the navigation wrapper, so _nav stays
                    // null afterwards.
                    _application.MainPage = new LoginPage();
                    break;
                case LORRIRIAPage.Whiteboard:
                    OpenNavigationPage(new WhiteboardPage());
                    break;
                case LORRIRIAPage.Logout:
                    // The token is removed first so that the check in OpenPageOrLogin reads the
                    // settings without it.
                    await LocalData.Settings.Remove("access_token");
                    await OpenPageOrLogin();
                    break;
            }
        }


		public static async Task OpenPageOrLogin(LORRIRIAPage? page)
        {
            //If we don't have an auth key or a password, then we'll force the User to log in
            if (await LocalData.GetToken() == null || await LocalData.GetPassword() == null)
            {
                OpenPage(LORRIRIAPage.Login);
            }
            else
            {
                // The master page is shown before OpenPage runs, so a page that replaces the whole
                // main page, as log out does, is not covered by it again.
                _application.MainPage = _masterPage;

                if (page.HasValue)
                {
                    OpenPage(page);
                }
                else
                {
                    OpenPage(LORRIRIAPage.Default);
                }
            }
        }

		public static async Task OpenPageOrLogin()
		{
			await OpenPageOrLogin(null);
		}

		public static void OpenNavigationPage(Page root)
        {
            // Page changes are queued onto the UI thread. Until the queued work runs, _nav remains
            // null.
            Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        Toaster.Log("About to wrap in a nav");
                        _nav = new NavigationPage(root)
                        {
                            BarBackgroundColor = Color.FromHex("#424242"),
                            BarTextColor = Color.White
                        };

                        Toaster.Log("about to set detail");
                        // On iOS, the new navigation page replaces the detail outright and becomes
                        // _nav.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            _masterPage.Detail = _nav;
                        }
                        else
                        {
                            // On other platforms, the existing detail stack is reused. The new
                            // page is inserted below the current root, and popping to root leaves
                            // only it: a stack [A, B] becomes [root, A, B] and then [root]. _nav
                            // then points at the existing detail, or null if the detail is not a
                            // NavigationPage.
                            Page rootPage = _masterPage.Detail.Navigation.NavigationStack[0];
                            _masterPage.Detail.Navigation.InsertPageBefore(root, rootPage);
                            _masterPage.Detail.Navigation.PopToRootAsync();
                            _nav = _masterPage.Detail as NavigationPage;
                        }
                        Toaster.Log("Detail Set");
                        // Closes the master menu so the newly set detail is visible.
                        _masterPage.IsPresented = false;

                    }
                );
        }

        public static void SetRootPageForRefresh(bool value)
        {
            // _nav is null between OpenPage and the queued main-thread update, and for Login;
            // then there is no root page to mark.
            if (_nav?.RootPage is IRefreshablePage)
            {
                ((IRefreshablePage)_nav.RootPage).NeedRefresh = value;
            }
        }
    }
}
