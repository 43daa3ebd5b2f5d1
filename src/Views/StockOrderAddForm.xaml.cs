/*
 * Form grid for picking a supplier: the select handler shows a SupplierList through the popup
 * callback, and that list's choice returns here, reshowing this form and storing the supplier.
 */
using BraneTro.Models.Response;
using BraneTro.Views.Components;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views
{
    public partial class StockOrderAddForm : Grid
    {
        protected Action<View> _openPopUp;
        protected SupplierResponse _supplier;
        public StockOrderAddForm(Action<View> openPopUp)
        {
            InitializeComponent();
            _openPopUp = openPopUp;
        }

        public void OnSelectSupplier(object sender, EventArgs args){
            _openPopUp.Invoke(new SupplierList(SelectSupplier));
        }

        /// <summary>
        /// Until this runs, _supplier stays null.
        /// </summary>
        public void SelectSupplier(SupplierResponse supplier){
            _openPopUp.Invoke(this);
            _supplier = supplier;
        }
    }
}
