/*
 * Maps a page identifier to a page built by ViewFactory from its view model type. Only RecipeBook
 * maps to a view model, so every other identifier yields null.
 */
using System;
using System.Collections.Concurrent;
using BraneTro.Views;
using Xamarin.Forms;
using BraneTro.Models.UI;
using XLabs.Forms.Mvvm;

namespace BraneTro.Service
{
	public static class PageManager
	{
		#region [ Members ]
		private static readonly ConcurrentDictionary<LORRIRIAPage, Page> _pages = new ConcurrentDictionary<LORRIRIAPage, Page>();
        #endregion

		#region [ Functions ]
		public static Page Get(LORRIRIAPage page)
		{
			// typeof(object) marks "no mapping" and is checked before any page is created.
			Type type = typeof(object);

			switch (page)
			{
                case LORRIRIAPage.RecipeBook:
					Init();
					type = typeof(ViewModels.RecipeBookViewModel);
					break;
			}

			// The result of CreatePage is cast with as, so a result that is not a Page also gives
			// null.
			return type != typeof(object) ? ViewFactory.CreatePage(type) as Page : null;
		}

		public static void Init()
		{
		}
		#endregion
	}
}
