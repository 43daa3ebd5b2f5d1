using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Windows.Input;
using BraneTro.Models.Response;

namespace BraneTro.Forms
{
    /// <summary>
    /// Implements a Bindable ListView that has infinite loading
    /// It will Execute a Command if provided when
    /// ItemAppearing Event is triggered by ListView
    /// </summary>
    public class LORRIRIAInfiniteListView : ListView
    {
        /// <summary>
        /// Static, so one caching choice is shared by every instance. It defaults to RetainElement.
        /// </summary>
        public static ListViewCachingStrategy CachingStrategy 
        {
            get { return cachingStrategy; }
            set { cachingStrategy = value; }
        }

        public static readonly BindableProperty LoadMoreCommandProperty =
			BindableProperty.Create<LORRIRIAInfiniteListView, ICommand>(bp => bp.LoadMoreCommand, null, BindingMode.TwoWay);

        public ICommand LoadMoreCommand
		{
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
		}

		/// <summary>
		/// Static: setting this stops loading on every LORRIRIAInfiniteListView at once.
		/// </summary>
		public static bool DisableLoadMoreCommand = false;
		private static ListViewCachingStrategy cachingStrategy = ListViewCachingStrategy.RetainElement;

		public LORRIRIAInfiniteListView()
		{
            this.ItemAppearing += InfiniteListView_ItemAppearing;
		}

        /// <summary>
        /// Called when ListView has started rendering a new item
        /// Used to detect when we have reached the end of the list
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event</param>
		public void InfiniteListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			// Only IList sources are checked, so other item sources never trigger loading.
			var items = ItemsSource as IList;
			
            if (items == null || items.Count <= 0) return;

			// Loading runs when the last item appears. The match is by reference, so it must be
			// the same object instance.
			if (items != null && e.Item == items[items.Count - 1])
			{
				if (!LORRIRIAInfiniteListView.DisableLoadMoreCommand)
				{
                    // Execute only if the ViewModel is bound to the command
                    if (LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                    {
                        // CanExecute is checked first, so a busy command can refuse repeated
                        // triggers.
                        LoadMoreCommand.Execute(null);
                    }
				}
			}
		}

	}
}
