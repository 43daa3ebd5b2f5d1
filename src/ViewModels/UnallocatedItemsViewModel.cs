/*
 * Backs a page that lists the pending stock items of one proforma invoice. Init must run first: it
 * stores the invoice and supplier ids, loads the items, then loads the measurement, pack and
 * category lists used for editing. Refresh reloads the same invoice into the existing collection.
 * The delete and add calls remove the item from the local list only after the repository reports
 * success.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using XLabs.Forms.Mvvm;

namespace BraneTro.ViewModels
{
    public class UnallocatedItemsViewModel : ViewModel
	{
		/// <summary>
		/// With Supplier "Dairy" and InvoiceNumber "1042" this reads "Dairy - Invoice #1042"; it is
		/// built on every read and takes nothing from SupplierName.
		/// </summary>
		public string Title { get { return string.Format("{0} - Invoice #{1}", Supplier, InvoiceNumber);} }
		public string Supplier { get; set; } = "";
        public string InvoiceNumber { get; set; } = "";
		public ObservableCollection<PendingStockItem> Items { get; set; }
		public int ProformaInvoiceId { get; private set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public ObservableCollection<MeasurementResponse> Measurements { get; private set; }
        public ObservableCollection<MeasurementResponse> Packs { get; private set; }
        public ObservableCollection<StockCategoryResponse> Categories { get; private set; }
        public LinkPDFInvoiceViewModel PreviousVM { get; set; }

        public UnallocatedItemsViewModel()
		{
			// Starts empty so bindings have a collection before Init finishes.
			Items = new ObservableCollection<PendingStockItem>();
			NotifyPropertyChanged("Items");
		}

		/// <summary>
		/// Uses ProformaInvoiceId, which stays 0 until Init sets it; clearing and refilling the
		/// same collection lets bound views update through its change events.
		/// </summary>
		public async Task Refresh(){
			var pendingStock = await StockPendingRepository.GetPendingStock(ProformaInvoiceId);

			Items.Clear();
			foreach(PendingStockItem item in pendingStock){
				Items.Add(item);
			}
		}

        public async void Init(int proformaInvoiceId, int supId, string supName, LinkPDFInvoiceViewModel previousVM)
        {
            SupplierId = supId;
            SupplierName = supName;
            ProformaInvoiceId = proformaInvoiceId;
            var items = await StockPendingRepository.GetPendingStock(proformaInvoiceId);
            // Init replaces the collection instead, so the Items notification is needed for
            // bindings to pick up the new instance.
            Items = new ObservableCollection<PendingStockItem>(items);
            NotifyPropertyChanged("Items");

            // These lists load one awaited call after another, after the items have already been
            // published.
            Measurements = new ObservableCollection<MeasurementResponse>(await MeasurementManager.Instance.GetAsList());
            Packs = new ObservableCollection<MeasurementResponse>(await MeasurementManager.Instance.GetAllDistinctSupplierMeasurements());
            Categories = new ObservableCollection<StockCategoryResponse>((await StockRepository.GetCategories(-1,false,false)));
            PreviousVM = previousVM;
        }

		/// <summary>
		/// Only writes the repository's answer for this invoice to the log; Items is left
		/// unchanged.
		/// </summary>
		internal async void GetNewItems(){
			Toaster.Log(await StockPendingRepository.CheckIfTheProformaInvoiceHaveNewStockItems(ProformaInvoiceId));

		}

		internal async Task<bool> DeleteStockItem(PendingStockItem item)
		{
			var worked = await StockPendingRepository.DeleteTheNewStockItem(item.stockPendingId);

			if(worked)
			{
				Items.Remove(item);
				Toaster.Toast("Item successfully deleted.", ToastType.Success);
			}

			return worked;


		}

        internal async Task<bool> AddStockItem(PendingStockItem item)
        {
            // As with a delete, success removes the item from the local pending list; on failure
            // the list and toast are untouched and false is returned.
            var worked = await StockPendingRepository.AddTheNewStockItem(item.stockPendingId);

            if (worked)
            {
                Items.Remove(item);
                Toaster.Toast("Item successfully added.", ToastType.Success);
            }

            return worked;


        }
    }
}
