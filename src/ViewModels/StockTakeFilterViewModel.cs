/*
 * Edits the filter choices for stock take details, by date range, by supplier or by a previous
 * stock take, and moves them to and from a shared StockTakeDetailFilter. CopyData loads the
 * filter's flags and dates into the bindable properties. ApplyFilter writes the flags, dates and
 * chosen ids back, using -1 when no stock take or supplier is chosen. Filter must be assigned
 * before either method is called, since the constructor does not create one.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using BraneTro.Repositories;
using BraneTro.Models.Filters;
using BraneTro.Models.Response;
using BraneTro.Service;
using static BraneTro.Service.Routing;

namespace BraneTro.ViewModels
{
    public class StockTakeFilterViewModel: ViewModel
    {

		// --------------------------------------------
		// #property
		// --------------------------------------------
		protected Boolean		_isFilterByDate;
		protected Boolean		_isFilterBySupplier;
		protected Boolean		_isFilterByStockTake;
		protected StockTakeResponse _stocktake;
		protected SupplierResponse	_supplier;
		protected DateTime			_orderedStartDate;
		protected DateTime			_orderedEndDate;

		// #input
		public StockTakeDetailFilter Filter { get; set; }

		// #output
		public Double FilterByDateLabelOpacity
		{
			get {
				if (!IsFilterByDate)
				{
					return 0.5;
				}
				return 1d;
			}
		}

		public Double FilterBySupplierLabelOpacity
		{
			get {
				if (!IsFilterBySupplier)
				{
					return 0.5;
				}
				return 1d;
			}
		}

		public Double FilterByStockTakeLabelOpacity
		{
			get {
				if (!IsFilterByStockTake)
				{
					return 0.5;
				}
				return 1d;
			}
		}

		public Boolean IsFilterByDate
		{
			get { return _isFilterByDate; }
			set { SetProperty(ref _isFilterByDate, value); }
		}

		public Boolean IsFilterBySupplier
		{
			get { return _isFilterBySupplier; }
			set { SetProperty(ref _isFilterBySupplier, value); }
		}

		/// <summary>
		/// Setting this flag always drops the chosen stock take, so StockTake must be set after the
		/// flag, not before.
		/// </summary>
		public Boolean IsFilterByStockTake
		{
			get { return _isFilterByStockTake; }
			set
			{
				SetProperty(ref _isFilterByStockTake, value);
				this._stocktake = null;
			}
		}

		public DateTime OrderedStartDate
		{
			get { return _orderedStartDate; }
			set { SetProperty(ref _orderedStartDate, value, "OrderedStartDate"); }
		}

		public DateTime OrderedEndDate
		{
			get { return _orderedEndDate; }
			set { SetProperty(ref _orderedEndDate, value, "OrderedEndDate"); }
		}

		/// <summary>
		/// Write-only; the value is used only by ApplyFilter.
		/// </summary>
		public StockTakeResponse StockTake
        {
			set
            {
				this._stocktake = value;
            }     
        }

		public SupplierResponse Supplier
		{
			set
			{
				this._supplier = value;
			}
		}

		public void ApplyFilter()
        {
			this.Filter.IsFilterByStockTake		= this._isFilterByStockTake;
			this.Filter.IsFilterBySupplier		= this._isFilterBySupplier;
			this.Filter.IsFilterByDate			= this._isFilterByDate;

			// With no chosen stock take or supplier, -1 is written, for example a null supplier
			// gives SupplierId -1.
			this.Filter.LastStockTakeId			= this._stocktake == null ? -1  : this._stocktake.StockTakeId;
			this.Filter.SupplierId				= this._supplier == null ? -1   : this._supplier.SupId;
			this.Filter.StartDate				= this._orderedStartDate;
			this.Filter.EndDate					= this._orderedEndDate;
		}

		/// <summary>
		/// Sets the fields through SetProperty with explicit names so that bindings are notified.
		/// The chosen stock take and supplier are not copied back.
		/// </summary>
		public void CopyData()
		{
			this.SetProperty(ref _isFilterByStockTake, this.Filter.IsFilterByStockTake, "IsFilterByStockTake");
			this.SetProperty(ref _isFilterBySupplier, this.Filter.IsFilterBySupplier, "IsFilterBySupplier");
			this.SetProperty(ref _isFilterByDate, this.Filter.IsFilterByDate, "IsFilterByDate");

			this.SetProperty(ref _orderedStartDate, this.Filter.StartDate, "OrderedStartDate");
			this.SetProperty(ref _orderedEndDate, this.Filter.EndDate, "OrderedEndDate");
		}

	}
}
