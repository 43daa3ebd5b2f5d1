/*
 * Lists the ways to group orders: by supplier or template, by supplier, by template, or by
 * category. SupplierOrTemplate is 0 and the rest count upward.
 */
using System.Runtime.CompilerServices;
using BraneTro.Models.Response;
using BraneTro.Service;
using Acr.UserDialogs;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Forms.Mvvm;
using BraneTro.Views.Components;
using BraneTro.ViewModels;
using BraneTro.Models.UI;
using BraneTro.Views.Interfaces;

namespace BraneTro.Views
{
    #region [ OrderStyle ]
    public enum OrderStyle
	{
		SupplierOrTemplate = 0,
		Supplier,
		Template,
		Category
	}
    #endregion


}
