/*
 * Links a web page that draws the outlet tree with native code. Outlet data and the current outlet
 * reach the page as JavaScript calls, through handlers that are wired up only when WebkitClient is
 * assigned. Until then, AddOulets and UpdateCurrentOutlet find no handlers and do nothing. Actions
 * sent back from the page go through HandleAction, which turns "selectOutlet" into the
 * OutletSelected event.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using BraneTro.Models.Response;
using BraneTro.Views.Interfaces;
using System.IO;

namespace BraneTro.Forms
{
	public class LORRIRIAOutletTreeView : WebView, IWebActionHandler
	{
		// Path to the HTML file embedded within the application
		public const string INDEX_PATH = "HTML/OutletTree/index.html";

		public delegate void OnOutletSelected(string id);
		public event OnOutletSelected OutletSelected;

		// Adding items update - For Filters
		public delegate void OnOutletsAdded(List<OutletResponse> items);
		public event OnOutletsAdded OutletsAdded;

		// External event to toggle Current Outlet
		public delegate void OnOutletSwitched(string outletId);
		public event OnOutletSwitched OutletSwitched;

		public AbstractWebkitClient WebkitClient
		{
            set
            {
                // Each assignment adds new handlers without removing earlier ones, so after a
                // second assignment every call reaches both clients.
                OutletsAdded += (List<OutletResponse> items) =>
                {
                    foreach (var item in items)
                    {
                        // The id and level go in unquoted and the four strings go inside single
                        // quotes after escaping. For example, the name a'b is sent as 'a\'b'.
                        value.EvaluateJavascript(string.Format("addData({0},'{1}','{2}','{3}','{4}', {5} );",
                                                               item.OutletId,
                                                               EscapeJs(item.UniqueId),
                                                               EscapeJs(item.DisplayOutletName),
                                                               EscapeJs(item.OutletName),
                                                               EscapeJs(item.ParentOutletName),
                                                               item.OutletLevel
                                                              ));
                    }

                    // reload() runs once after the whole batch, not once per item.
                    value.EvaluateJavascript("reload();");
                };

                this.OutletSwitched += (string outletId) =>
                {
                    value.EvaluateJavascript("switchOutlet('" + EscapeJs(outletId) + "');");
                };
            }
		}

		static string EscapeJs(string text)
		{
			// Backslashes are doubled before quotes are escaped, so the backslash added in front
			// of a quote is not doubled again. A null text is returned as null.
			return text == null ? null : text.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Public method for adding outlets to the Tree
		/// </summary>
		/// <param name="items">Items.</param>
		public void AddOulets(List<OutletResponse> items)
		{
			//Evaluate Javascript
			if (this.OutletsAdded != null) this.OutletsAdded(items);
		}

		public void SelectOutlet(string id)
		{
			if (this.OutletSelected != null) this.OutletSelected(id);
		}

		/// <summary>
		/// Public Method to Update the Current Outlet (Tree View Header)
		/// </summary>
		/// <param name="outletId">Outlet identifier.</param>
		public void UpdateCurrentOutlet(string outletId)
		{
			if (this.OutletSwitched != null) this.OutletSwitched(outletId);
		}

		public bool HandleAction(string action, Dictionary<string, string> attrs)
		{
			switch (action)
			{
				case "selectOutlet":
                    // The first attribute's value is taken as the id whatever its key, and First
                    // throws if attrs is empty.
                    this.SelectOutlet(attrs.First().Value);
					return true;

				default:
					return false;
			}
		}

		public void OnActionCompleted()
		{
		}

	}
}
