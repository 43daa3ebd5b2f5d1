/*
 * Loads, edits and saves the counted lines of one stock take. Init resets state, stores the stock
 * take and gives Filter its id. GetStockTakeDetails and SearchByBarcode then fetch rows through
 * StockTakeRepository, laying any counts already kept in EditedItems over the fetched rows.
 * GetStockTakeTotalValues loads the totals, which UpdateStockTakeValues then adjusts in place.
 * While the page is open, StartAutoSave runs a background loop that writes EditedItems to Caching
 * every ten seconds. ReloadCachedData restores them from there, and SaveStockTake sends them and
 * clears the cache.
 */
using BraneTro.Service.Storage;
using System;
using XLabs.Forms.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BraneTro.Models;
using BraneTro.Models.Response;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using BraneTro.Repositories;
using static BraneTro.Service.Routing;
using BraneTro.Views;
using Newtonsoft.Json;
using BraneTro.Service;
using System.Threading;
using BraneTro.Models.Request;
using BraneTro.Models.Filters;
using Acr.UserDialogs;

namespace BraneTro.ViewModels
{

    public class StockTakeDetailViewModel: ViewModel
    {

		/// <summary>
		/// Cache keys are built from this prefix; see GetCachedDataId and the key PREFIX + "0" used
		/// for an unsaved stock take.
		/// </summary>
		public const string PREFIX				= "stocktake_detail_";
		private const string EDITED_ITEMS		= "edited_items_";

		// --------------------------------------------
		// #property
		// --------------------------------------------

		protected string _currentCategory;
		protected Double _currentCategoryValue;
		protected Double _totalValue;
		
		protected StockTakeResponse _stockTake;
		protected StockTakeValueResponse _stockTakeValues;
		protected bool _autoSave;

		/// <summary>
		/// Created by Init and replaced by StartAutoSave once cancelled; each autosave loop checks
		/// the source it was started with.
		/// </summary>
		protected System.Threading.CancellationTokenSource _cts;

		// #output
		public ObservableCollection<StockTakeDetailItemViewModel> Items { get; set; }
		public List<StockTakeDetailItemViewModel> EditedItems { get; set; }


		/// <summary>
		/// Stock supplier ids of the rows in Items, kept in step with Items so that repeated loads
		/// add no duplicate rows.
		/// </summary>
		private List<Int32> ItemIds;

		public string Title
        {
			get { return _stockTake.StocktakeDate.ToString("dd/MM/yyyy"); }
        }


		// #cache
		protected string _cachedItems = "";

		// #input
		public StockTakeDetailFilter Filter { get; set; }
		public bool NeedReloadCategory { get; set; }
		/// <summary>
		/// Must be assigned before any loading method runs, since they call it without a null
		/// check.
		/// </summary>
		public Action<Boolean> ShowActivityIndicatorAction { get; set; }

		/// <summary>
		/// Builds a new Command on each read; a parameter that is not an Action becomes null and no
		/// finish action runs.
		/// </summary>
		public ICommand LoadStockTakesCommand
		{
			get
			{
				return new Command(async callback => await GetStockTakeDetails(callback as Action));
			}
		}

		/// <summary>
		/// The category value is looked up by Filter.CategoryId, not by this name, so the filter's
		/// CategoryId must be set first. If there are several matches, the last one wins; if there
		/// are no values or no match, the value is 0.
		/// </summary>
		public string CurrentCategory
		{
			get { return _currentCategory; }
			set
			{
				SetProperty(ref _currentCategory, value);

				Double val = 0;
				if (_stockTakeValues != null)
				{
					foreach (var item in _stockTakeValues.Categories)
					{
						if (this.Filter.CategoryId == item.StockCategoryId)
						{
							val = item.SumByCategory;
						}
					}
				}
				CurrentCategoryValue = val;

				NotifyPropertyChanged("IsCategorySelected");
			}
		}

		public Double CurrentCategoryValue
		{
			get { return _currentCategoryValue; }
			set { SetProperty(ref _currentCategoryValue, value); }
		}

		public Double TotalValue
		{
			get { return (_totalValue = _stockTake.TotalStockValue); }
			set
			{
				// The stocktake is updated first, since the change notice makes bindings read the
				// getter.
				this._stockTake.TotalStockValue = value;
				SetProperty(ref _totalValue, value);
			}
		}

		// --------------------------------------------
		// #constructor
		// --------------------------------------------

		public StockTakeDetailViewModel()
		{
			Filter				= new StockTakeDetailFilter();
		}

		/// <summary>
		/// ClearData nulls _stockTake and resets Filter, so it must run before the new stock take
		/// and its id are assigned.
		/// </summary>
		public void Init( StockTakeResponse stockTake)
        {
			ClearData();
			_stockTake				= stockTake;
			NeedReloadCategory		= true;
			Filter.StockTakeId		= _stockTake.StockTakeId;
			_cts					= new CancellationTokenSource();
			this._cachedItems		= null;
        }

		public void Init(StockTakeResponse stockTake, int templateId)
		{
			Init(stockTake);
			Filter.TemplateId = templateId;
		}
		
		/// <summary>
		/// With collectionOnly set, only the loaded rows are cleared; edits, the stock take and the
		/// filter are kept.
		/// </summary>
		public void ClearData( bool collectionOnly = false )
        {
			if(Items == null)
            {
				Items				= new ObservableCollection<StockTakeDetailItemViewModel>();
				ItemIds				= new List<int>();
			} else
            {
				Items.Clear();
				ItemIds.Clear();
            }

			if(collectionOnly)
            {
				return;
            }

			if(EditedItems == null)
            {
				EditedItems			= new List<StockTakeDetailItemViewModel>();
            } else
            {
				EditedItems.Clear();
            }

			_stockTake				= null;
			Filter.Reset();
		}

		/// <summary>
		/// Requires GetStockTakeTotalValues to have run. Example: a total of 100 with a change of
		/// +5 becomes 105, and the sums of the item's category and of the filtered category also
		/// grow by 5.
		/// </summary>
		public void UpdateStockTakeValues(StockTakeDetailItemViewModel item, double changedValue)
		{
			TotalValue += changedValue;

			foreach (StockTakeCategoryValueResponse category in _stockTakeValues.Categories)
			{
				if (item.StockCategoryId == category.StockCategoryId)
				{
					category.SumByCategory += changedValue;
				}
				if (Filter.CategoryId == category.StockCategoryId)
				{
					CurrentCategoryValue += changedValue;
				}
			}
		}


		// ---------------------------------------------
		// #action
		// ---------------------------------------------
	
		public async Task SearchStockTakeForAllocating()
        {
			//Construct new filter
			this.OriginalFilter		= Filter;
			// The initializer still reads the old Filter, because the right side is evaluated
			// before the assignment, so only the stock take id carries over.
			this.Filter				= new StockTakeDetailFilter()
			{
				StockTakeId			= this.Filter.StockTakeId,
			};
			this.Items.Clear();
			this.ItemIds.Clear();

			await this.GetStockTakeDetails();
		}

		public async Task StopAllocating()
        {
			this.Items.Clear();
			this.ItemIds.Clear();
			this.Filter				= this.OriginalFilter;

			await this.GetStockTakeDetails();
		}

		/// <summary>
		/// Holds the filter in use before allocation search so that StopAllocating can restore it.
		/// </summary>
		private StockTakeDetailFilter OriginalFilter { get; set;  }

		/// <summary>
		/// Passes the filter and the number of rows already loaded, then adds only rows whose stock
		/// supplier id is new.
		/// </summary>
		public async Task GetStockTakeDetails(Action finishAction = null)
		{

			// Show Loading Indicator
			ShowActivityIndicatorAction(true);

			// Load data from database
			var items = await StockTakeRepository.GetStockTakeDetails<StockTakeDetailItemViewModel>( this.Filter, this.Items.Count );

			// Fetched rows take the counts and subtotal from any matching edited item, so unsaved
			// edits survive a reload.
			foreach (var item in items)
			{
				foreach (var editedItem in EditedItems)
				{
					if (item.StockSupplierId == editedItem.StockSupplierId)
					{
						item.QtyCount					= editedItem.QtyCount;
						item.QtyCountByMeasurement		= editedItem.QtyCountByMeasurement;
						item.SubTotal					= editedItem.SubTotal;
					}
				}

				if(!this.ItemIds.Contains( item.StockSupplierId ))
                {
					Items.Add(item);
					ItemIds.Add(item.StockSupplierId);
				}
			}

			NotifyPropertyChanged("Items");

			// Hide Loading Indicator
			ShowActivityIndicatorAction(false);

			if (finishAction != null)
			{
				finishAction();
			}
		}

		/// <summary>
		/// Looks up one row by barcode within this stock take and returns the first match, with
		/// edits laid over it and added to Items if new, or null if nothing matched.
		/// </summary>
		public async Task<StockTakeDetailItemViewModel> SearchByBarcode( string barcode )
        {
			// Show Loading Indicator
			ShowActivityIndicatorAction( true );

			// Load data from database
			var items = await StockTakeRepository.GetStockTakeDetails<StockTakeDetailItemViewModel>(
				new StockTakeDetailFilter() {
					Keyword				= barcode,
					SearchType			= 6,
					StockTakeId			= this.Filter.StockTakeId
				}, 0, 22
			);

			StockTakeDetailItemViewModel scanResult = null;
			if ( items.Count > 0 )
			{

				scanResult				= items[0];

				foreach (var cachedItem in EditedItems)
				{
					if (scanResult.StockSupplierId == cachedItem.StockSupplierId)
					{
						scanResult.QtyCount					= cachedItem.QtyCount;
						scanResult.QtyCountByMeasurement		= cachedItem.QtyCountByMeasurement;
						scanResult.SubTotal					= cachedItem.SubTotal;
					}
				}

				if ( !this.ItemIds.Contains( scanResult.StockSupplierId ) )
				{
					Items.Add(scanResult);
					ItemIds.Add(scanResult.StockSupplierId);
				}

			}

			// Hide Loading Indicator
			ShowActivityIndicatorAction(false);

			return scanResult;
        }

		public async Task GetStockTakeTotalValues()
		{
			// Show Loading Indicator
			ShowActivityIndicatorAction(true);

			// Load data from database
			this._stockTakeValues = await StockTakeRepository.GetStockTakeValues(_stockTake.StockTakeId, Filter.TemplateId);

			// Goes through the TotalValue setter, so the stock take's own total is updated as
			// well.
			TotalValue = _stockTakeValues.TotalStockValue;
		}

		public bool IsCategorySelected
		{
			get {
				return !String.IsNullOrEmpty(CurrentCategory);
			}
		}

		public async Task<List<StockCategoryResponse>> GetCategories(bool ignoreCache = false)
        {
			return await StockRepository.GetCategories(Filter.TemplateId, false, ignoreCache);
		}

		// -------------------------
		//  # Save Stock Take
		// -------------------------

		public async Task SaveStockTake()
        {
			// Only edited items are sent; a detail id below 1, for example 0, is sent as -1.
			var reqData = new StockTakeSaveRequest() {
				StocktakeDate			= _stockTake.StocktakeDate.ToString("D"),
				StocktakeDesc			= _stockTake.StocktakeDesc,
				StocktakeId				= _stockTake.StockTakeId,
				StocktakeTemplateId		= Filter.TemplateId,
			};

			foreach (var item in this.EditedItems)
			{
				reqData.Items.Add(new StockTakeSaveItemRequest()
				{
					QtyCount					= item.QtyCount.ToString(),
					StockSupplierId				= item.StockSupplierId,
					StocktakeDetailId			= item.StocktakeDetailId < 1 ? -1 : item.StocktakeDetailId,
					StockUnitOfMeasurementId	= item.StockUnitOfMeasurementId,
				});
			}

			await StockTakeRepository.SaveStockTake(
				reqData,
				async () =>
				{
					this.StopAutoSave();
					await this.ClearCachedData();
					// Also drops the header cached by the autosave loop under PREFIX + "0".
					await Caching.Instance.Remove(PREFIX + 0);
					await NavPage.PopToRootAsync();
					(NavPage.CurrentPage as StockTakeList).RefreshData();
				},
				null
			);
		}
		

		// -----------------------------------
		//  # autosave
		// -----------------------------------

		public static string GetCachedDataId(int id)
		{
			// Ids above zero get their own key, for example 42 gives
			// "stocktake_detail_edited_items_42"; every id of 0 or below shares the key ending in
			// "0".
			return PREFIX + EDITED_ITEMS + ((id > 0) ? id.ToString() : "0");
		}

		public string GetCachedDataId()
		{
			return PREFIX + EDITED_ITEMS + ( (this._stockTake.StockTakeId > 0) ? this._stockTake.StockTakeId.ToString() : "0");
		}

		/// <summary>
		/// Init must run first, since it creates _cts.
		/// </summary>
		public void StartAutoSave()
		{
			_autoSave = true;
			// on Page load, attempt to save new Data every 10 seconds
			
			// StopAutoSave cancels and disposes the source, so each start after a stop takes a new
			// one.
			if (this._cts.IsCancellationRequested)
				this._cts = new CancellationTokenSource();
			Action saveData = AutoSaveAction(this._cts);

			try
			{
				Task.Factory.StartNew(saveData, this._cts.Token);
			}
			catch (Exception) { }
		}

		public void StopAutoSave()
		{
			// Clearing the flag ends the loop after its current wait even if no cancellation is
			// seen.
			_autoSave = false;

			if (this._cts == null)
			{
				return;
			}

			// Stopping twice would call Cancel on a source that is already disposed, so it returns
			// early. StartAutoSave makes a new source.
			if (this._cts.IsCancellationRequested)
			{
				return;
			}

			this._cts.Cancel();
			this._cts.Dispose();
		}

		/// <summary>
		/// Loads from the cache only when nothing is loaded yet; true means the cache returned a
		/// value for this stock take's key.
		/// </summary>
		public async Task<Boolean> SavedDataExist()
		{
			if (this._cachedItems == null)
			{
				await this.LoadSavedData();
			}

			return (_cachedItems != null);
		}

		/// <summary>
		/// Replaces the contents of EditedItems with the cached items, keeping the existing list
		/// instance if there is one.
		/// </summary>
		public void ReloadCachedData()
		{
			if(this._cachedItems == null)
			{
				return;
			}

			var cachedObject = JsonConvert.DeserializeObject<List<StockTakeDetailItemViewModel>>(this._cachedItems);
			if(EditedItems == null)
            {
				this.EditedItems = cachedObject;
			}
			else
			{
				if(EditedItems.Count > 0)
                {
					EditedItems.Clear();
                }
				EditedItems.AddRange(cachedObject);
			}
		}

		public async Task ClearCachedData()
		{
			try {
				// Cleared first, so SavedDataExist will query the cache again next time.
				_cachedItems = null;
				await Caching.Instance.Remove(this.GetCachedDataId());
			} catch (Exception ex)
			{
				Toaster.Log("Stocktake exception:\n" + ex, "ClearCachedData");
			}
		}
		

		protected async Task LoadSavedData()
		{
			this._cachedItems = await Caching.Instance.Get(this.GetCachedDataId());
		}

		/// <summary>
		/// The loop waits ten seconds, stops if its own source is cancelled, then writes a snapshot
		/// array of EditedItems. For a stock take with a negative id, it also caches a copy of the
		/// header with id -1 so that the unsaved stock take can be rebuilt. It waits for the
		/// edited-items write before the next round.
		/// </summary>
		protected Action AutoSaveAction( CancellationTokenSource cts )
        {
			return () =>
			{
				//create task for saving data
				while(_autoSave)
                {
					Task.WaitAll(Task.Delay(10000));


					if ( cts.IsCancellationRequested )
                    {
						break;
                    }

					var saveTask			= Caching.Instance.Set(this.GetCachedDataId(), JsonConvert.SerializeObject(this.EditedItems.ToArray()));
					
					if( this._stockTake.StockTakeId < 0)
                    {
						var cachedStockTake = new StockTakeResponse() {
							StockTakeId			= -1,
							StocktakeDate		= this._stockTake.StocktakeDate,
							StocktakeDesc		= this._stockTake.StocktakeDesc,
							OutletName			= this._stockTake.OutletName,
						};
						Caching.Instance.Set(PREFIX + "0", JsonConvert.SerializeObject(cachedStockTake));
					}

					Task.WaitAll(saveTask);
				}

			};
		}

	}
}
