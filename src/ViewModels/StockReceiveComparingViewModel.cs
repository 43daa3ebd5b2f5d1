/*
 * Drives the screen that compares received stock with its proforma invoice. Init must store the
 * invoice before the view appears, because OnViewAppearing uses its id to load the order and
 * invoice header and the comparison rows. Finish sorts the rows into those that need a credit and
 * the rest. If any need a credit, the answer from CheckProceedCreditNote decides between opening a
 * new return order filled from those rows and transferring the invoice at once. The return order
 * page receives TransferInvoice as an argument, and a successful transfer flags the root page for
 * refresh and pops back to it.
 */
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using BraneTro.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;

namespace BraneTro.ViewModels
{
	public class StockReceiveComparingViewModel : ViewModel
	{
		public ObservableCollection<StockReceiveComparingItemViewModel> Items
		{
			get; private set;
		}
		public ObservableCollection<StockReceiveComparingItemViewModel> CreditNoteItems
		{
			get; private set;
		}
		public ProformaInvoiceResponse ProformaInvoice
		{
			get;
			private set;
		}
		public string InvoiceNumber
		{
			get; set;
		}
		public DateTime InvoiceDate
		{
			get; set;
		}
		public string OrderNumber
		{
			get; set;
		}
		public DateTime OrderDate
		{
			get; set;
		}

		public StockReceiveComparingViewModel() : base()
		{
			Items = new ObservableCollection<StockReceiveComparingItemViewModel>();
			CreditNoteItems = new ObservableCollection<StockReceiveComparingItemViewModel>();
		}
		public void Init(ProformaInvoiceResponse proformaInvoice)
		{
			ProformaInvoice = proformaInvoice;
		}
		/// <summary>
		/// Set by the view to ask the user whether to raise a credit note; Finish calls it whenever
		/// at least one row qualifies, so it must be assigned before then.
		/// </summary>
		public Func<Task<bool>> CheckProceedCreditNote;

		public async override void OnViewAppearing()
		{
			base.OnViewAppearing();
			// Rows are appended without clearing first; OnViewDisappearing empties Items, so a
			// later appearance does not show them twice.
			await StockReceiveRepository.GetComparingItems(ProformaInvoice.ProformaInvoiceId, 
				(string oNumber, DateTime oDate, string iNumber, DateTime iDate, System.Collections.Generic.List<StockReceiveComparingItemViewModel> items) =>
				{
					InvoiceNumber = iNumber;
					InvoiceDate = iDate;
					OrderNumber = oNumber;
					OrderDate = oDate;

					// The four header values are plain auto-properties with no change notification
					// of their own, so bound views are told here.
					NotifyPropertyChanged(nameof(InvoiceNumber));
					NotifyPropertyChanged(nameof(InvoiceDate));
					NotifyPropertyChanged(nameof(OrderNumber));
					NotifyPropertyChanged(nameof(OrderDate));

					foreach (var item in items)
					{
						Items.Add(item);
					}
				});
		}
		public async Task Finish()
		{
			// Only damaged, incorrect product, incorrect quantity and overcharged rows go to the
			// return order. CreditNoteItems is gathered afresh on each call, so finishing again
			// adds no row twice.
			CreditNoteItems.Clear();
			foreach (var item in Items)
			{
				if (item.Action == StockReceiveItemRequiredAction.DAMAGED_PRODUCT
					|| item.Action == StockReceiveItemRequiredAction.INCORRECT_PRODUCT
					|| item.Action == StockReceiveItemRequiredAction.INCORRECT_QUANTITY
					|| item.Action == StockReceiveItemRequiredAction.LOCKED_IN_PRICE_OVERCHARGED
				)
				{
					CreditNoteItems.Add(item);
				}
			}
			if (CreditNoteItems.Count > 0)
			{
				// When the user agrees, a new unsaved order with id -1 is built for the invoice's
				// supplier, numbered from the current time down to ten-thousandths of a second.
				if (await CheckProceedCreditNote())
				{
					//Jump to processing return order
					var returnOrderView = new StockOrderDetail(new StockOrderResponse
					{
						StockOrderId = -1,
						StockOrderDate = DateTime.Now,
						StockOrderNo = DateTime.Now.ToString("yyyyMMddHHmmssffff"),
						SupplierId = ProformaInvoice.SupplierId,
						SupplierName = ProformaInvoice.SupplierName
					}, ProformaInvoice.ProformaInvoiceId, TransferInvoice);
					// indexNumber is advanced inside the initializer, before an overcharged row
					// can be skipped, so a skipped row leaves a gap in the numbering.
					var indexNumber = 0;
					foreach (var item in CreditNoteItems)
					{
						// Each row is ordered at its invoiced quantity and price with par level 1;
						// the overcharged branch below replaces the cost.
						var stockItem = new StockOrderDetailItemViewModel()
						{
							Index = indexNumber++,
							StockOrderDetailId = -1,
							StockSupplierId = item.StockSupplierId,
							StockDesc = item.StockDesc,
							StockParLevel = 1,
							SupplierSellingUnit = item.SupplierSellingUnit,
							StockUnitOfMeasurementName = item.StockUnitOfMeasurementName,
							SupplierUnitMeasurement = item.SupplierUnitMeasurement,
							StockQty = item.InvoiceQty,
							StockOrderCost = item.InvoicePrice
						};
						if (item.Action == StockReceiveItemRequiredAction.DAMAGED_PRODUCT || item.Action == StockReceiveItemRequiredAction.INCORRECT_PRODUCT)
						{
							stockItem.Notes = "Not received product";
						}
						else
						if (item.Action == StockReceiveItemRequiredAction.INCORRECT_QUANTITY)
						{
							stockItem.Notes = "Incorrect quantity";
						}
						else
						if (item.Action == StockReceiveItemRequiredAction.LOCKED_IN_PRICE_OVERCHARGED)
						{
							stockItem.Notes = "Locked-In Price - Overcharged";
							// Only the overcharge is credited: invoice price 12 against supplier
							// cost 10 gives a cost of 2, while 9 against 10 gives -1 and the row
							// is left off the order.
							var discount = item.InvoicePrice - item.SupplierCost;
							if (discount < 0)
							{
								continue;
							}
							stockItem.StockOrderCost = discount;
						}
						returnOrderView.AddItem(stockItem);
					}
					await BraneTro.Service.Routing.NavPage.PushAsync(returnOrderView, true);
				}
				else
				{
					// Declining the credit note still transfers the invoice.
					TransferInvoice();
				}
			}
			else
			{
				TransferInvoice();
			}
		}
		/// <summary>
		/// Being async void, callers cannot await it; the failure callback is empty, so nothing in
		/// this class reacts to a failed transfer.
		/// </summary>
		protected async void TransferInvoice()
		{
			await StockReceiveRepository.TransferProformaInvoice(ProformaInvoice.ProformaInvoiceId, async () =>
			{
				Routing.SetRootPageForRefresh(true);
				Toaster.Toast("Moved proforma invoice successfully", ToastType.Success);
				await Service.Routing.NavPage.PopToRootAsync();
			}, () =>
			{
			});
		}

		/// <summary>
		/// Clearing both lists lets OnViewAppearing reload from scratch the next time the view
		/// appears.
		/// </summary>
		public override void OnViewDisappearing()
		{
			CreditNoteItems.Clear();
			Items.Clear();
			base.OnViewDisappearing();
		}
	}
}
