/*
 * Backs the screen where a received proforma invoice is checked line by line before saving. Init
 * resets the lines and totals from the invoice. CheckProformaInvoice then asks the server whether
 * the invoice can be opened, and if it can, GetInvoiceDetails loads the lines, the paper total and
 * the saved temperature and person metadata. Changes to lines, quantities or freight recompute
 * TotalTax and TotalActual, and TotalAdjusted subtracts Discount from TotalActual. Save refuses to
 * send until the invoice number is set, the adjusted total matches the paper total and some line
 * is checked or parked. It then posts each line with its status and either pops back a page when
 * any line is parked or opens the comparing screen.
 */
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using BraneTro.Views;
using MvvmHelpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;
using Routing = BraneTro.Service.Routing;

namespace BraneTro.ViewModels
{
	public class StockReceiveDetailViewModel : ViewModel
	{
		public Action<bool> ShowIndicator;
		/// <summary>
		/// Number of lines in the latest server response; the CollectionChanged handler compares it
		/// with Items.Count so totals are recomputed once, when the batch's last line arrives.
		/// </summary>
		protected int countNewRequest;
		public string PDFLink { get; set; }
		protected string _invoiceNumber;
		protected double _totalInvoice;
		protected double _totalActual;
		protected double _freight;
		protected double _discount;
		protected double _totalTax;

		protected bool _checkedTemperature;
		protected double _checkedTemperatureNumber;
		/// <summary>
		/// Metadata loaded from the server or created in Save; GetInvoiceDetails fetches it only
		/// while this is null, so later loads keep the values already held.
		/// </summary>
		protected StockReceiveMetadataResponse _metadata;

		public StockReceiveResponse StockOrder { get; private set; }
		public ProformaInvoiceResponse ProformaInvoice { get; private set; }
		public ObservableCollection<InvoiceItemViewModel> Items { get; private set; }
		public double TotalInvoice
		{
			get
			{
				return _totalInvoice;
			}
			set
			{
				SetProperty(ref _totalInvoice, value);
			}
		}
		public double TotalActual
		{
			get
			{
				return _totalActual;
			}
			set
			{
				// TotalAdjusted is raised after the backing field changes, so a listener reads the
				// new TotalActual.
				SetProperty(ref _totalActual, value);
				NotifyPropertyChanged(nameof(TotalAdjusted));
			}
		}
		public double TotalAdjusted
		{
			get
			{
				// Derived only; each setter that moves TotalActual or Discount raises the change
				// for this property.
				return TotalActual - Discount;
			}
		}
		public double Freight
		{
			get
			{
				return _freight;
			}
			set
			{
				SetProperty(ref _freight, value);
				// Freight is part of both totals, so each change recomputes them; Init sets it
				// right after clearing Items, so at that moment TotalActual equals the freight
				// alone.
				UpdateTotalPriceAndTotalTax();
			}
		}

		public string TypeName
		{
			get
			{
				if (ProformaInvoice.IsReturned)
					return "Return";
				return "Purchase";
			}
		}
		public double Discount
		{
			get
			{
				return _discount;
			}
			set
			{
				// Discount only enters TotalAdjusted; TotalActual and TotalTax are raised as well
				// so bound views refresh, though their values do not change here.
				SetProperty(ref _discount, value);
				NotifyPropertyChanged(nameof(TotalActual));
				NotifyPropertyChanged(nameof(TotalAdjusted));
				NotifyPropertyChanged(nameof(TotalTax));
			}
		}
		public string DiscountAsString
		{
			get
			{
				return _discount.ToString();
			}
			set
			{
				// Text that does not parse, such as a cleared field, counts as no discount.
				double.TryParse(value, out _discount);
				// The field is written directly rather than through SetProperty, so every
				// dependent property, Discount included, is raised by hand.
				NotifyPropertyChanged(nameof(TotalTax));
				NotifyPropertyChanged(nameof(Discount));
				NotifyPropertyChanged(nameof(DiscountAsString));
				NotifyPropertyChanged(nameof(TotalAdjusted));
			}
		}
		public double TotalTax
		{
			get
			{
				return _totalTax;
			}
			// Raises the change on every assignment, even when the value is the same.
			private set
			{
				_totalTax = value;
				NotifyPropertyChanged(nameof(TotalTax));
			}
		}
		public string InvoiceNumber
		{
			get
			{
				return _invoiceNumber;
			}
			set
			{
				SetProperty(ref _invoiceNumber, value);
			}
		}
		public string Supplier
		{
			get
			{
				if (ProformaInvoice == null)
				{
					return "";
				}
				return ProformaInvoice.SupplierName;
			}
		}
		public string InvoiceDate
		{
			get
			{
				if (ProformaInvoice == null)
				{
					return "";
				}
				// Shown as two-digit day, month and year separated by slashes.
				return ProformaInvoice.InvoiceDate.ToString("dd/MM/yy");
			}
		}

		protected string _personName = "";
		public string PersonName
		{
			get
			{
				return _personName;
			}
			set
			{
				SetProperty(ref _personName, value);
			}
		}
		public bool CheckedTemparature
		{
			get
			{
				return _checkedTemperature;
			}
			set
			{
				SetProperty(ref _checkedTemperature, value);
			}
		}
		/// <summary>
		/// The getter is true when there are items and every one is checked. The setter pushes a
		/// value other than the getter's onto every item.
		/// </summary>
		public bool CheckedAllItems
		{
			get
			{
				var result = Items.Count > 0;
				foreach (var item in Items)
				{
					if (!item.IsChecked)
					{
						result = false;
						break;
					}
				}
				return result;
			}
			set
			{
				if (value == CheckedAllItems)
					return;
				foreach (var item in Items)
				{
					item.IsChecked = value;
				}
			}
		}
		public int CheckedTemperatureStockId { get; set; }
		public double CheckedTemperatureNumber
		{
			get
			{
				return _checkedTemperatureNumber;
			}
			set
			{
				SetProperty(ref _checkedTemperatureNumber, value);
			}
		}
		public StockReceiveDetailViewModel()
		{
			Items = new ObservableCollection<InvoiceItemViewModel>();
			// With a batch of 3 lines loaded into the empty list, countNewRequest is 3, so the
			// adds at counts 1 and 2 are ignored and totals are computed once at 3. Lines added
			// later by OnStockAdded push the count past it, which is why that method recomputes
			// totals itself.
			Items.CollectionChanged += (sender, e) =>
			{
				if (e.Action == NotifyCollectionChangedAction.Add)
				{
					if (this.countNewRequest == Items.Count)
					{
						UpdateTotalPriceAndTotalTax();
					}
				}
			};
		}
		public void Init(ProformaInvoiceResponse proformaInvoice, StockReceiveResponse stockOrder = null)
		{
			Items.Clear();
			ProformaInvoice = proformaInvoice;
			Freight = Math.Round(ProformaInvoice.TaxInclusiveFreight, 2);
			// Rounding is stored with the opposite sign: a Rounding of -0.03 becomes a Discount of
			// 0.03.
			Discount = Math.Round(-ProformaInvoice.Rounding, 2);
			InvoiceNumber = ProformaInvoice.InvoiceNumber;
			// The paper total starts at 0 and is filled in from the first loaded line when that
			// line carries one.
			TotalInvoice = 0;
			if (stockOrder != null)
			{
				StockOrder = stockOrder;
			}
			else
			{
				StockOrder = new StockReceiveResponse();
			}
			// Returns before the lines arrive; they load later, when the server answers.
			CheckProformaInvoice();
		}
		internal async Task RequestDataEntry()
		{
			// Any failure, including PDFLink still being null because GetPDFLink found no link, is
			// reported through SendError and not passed to the caller.
			try
			{
				//include PDFLink, outlet id, proforma invoice id
				var indexOfLast = PDFLink.LastIndexOf('=') + 1;
				// The file name is everything after the last '='; a link with no '=' gives
				// LastIndexOf -1, so the whole link is used.
				var filename = PDFLink.Substring(indexOfLast);
				await ProformaInvoiceRepository.RequestDataEntry(new RequestForEntryDataWrapper()
				{
					fileName = filename,
					outletId = ProformaInvoice.outletId,
					proformaInvoiceId = ProformaInvoice.ProformaInvoiceId,
					stockOrderId = StockOrder.StockOrderId
				});
				SendEmailRepository.SendAnalytics(32566, $"Data entry requested.{filename}", nameof(RequestDataEntry));
			}
			catch (Exception ex)
			{
				// logging
				SendEmailRepository.SendError(328236879, "Could not request entry:\n" + ex.StackTrace, nameof(RequestDataEntry));
			}
		}

		public void UpdateTotalPriceAndTotalTax()
		{


			var tax = 0.0;
			var total = 0.0;
			foreach (var item in Items)
			{
				tax += item.InvoiceDetailTax;
				total += item.SubTotal;
			}
			// Freight already includes GST, so only its tax share is added: with GST 0.1, freight
			// 11 adds 11 × 0.1 / 1.1 = 1.
			tax += Freight * Configuration.GST / (1 + Configuration.GST);

			TotalTax = Math.Round(tax, 2);
			// Discount is subtracted once, in TotalAdjusted. With items 100, freight 10 and
			// discount 5, TotalActual is 110 and TotalAdjusted is 105.
			TotalActual = total + Freight;
		}
		/// <summary>
		/// TypeName reads ProformaInvoice.IsReturned, which raises no change here, so callers use
		/// this method to refresh it.
		/// </summary>
		public void UpdateInvoiceType()
		{
			NotifyPropertyChanged(nameof(TypeName));
		}
		/// <summary>
		/// Passing false clears every item's check through the CheckedAllItems setter when every
		/// item is checked. Passing true changes no item.
		/// </summary>
		public void UpdateCheckedAllItems(bool itemChecked = true)
		{
			if (!itemChecked)
			{
				CheckedAllItems = false;
			}
			else
			{
				var all = true;
				foreach (var item in Items)
				{
					if (!item.IsChecked)
					{
						all = false;
						break;
					}
				}

				CheckedAllItems = all;
			}
			// The CheckedAllItems setter never raises a change itself, so the binding is refreshed
			// here in both branches.
			NotifyPropertyChanged(nameof(CheckedAllItems));
		}
		public async void GetInvoiceDetails()
		{
			if (ShowIndicator != null)
				ShowIndicator(true);
			await StockReceiveRepository.GetInvoiceDetailsFromProforma(ProformaInvoice.ProformaInvoiceId, async (string responseBody) =>
				{
					// Each element of the response's data array becomes one line, given the next
					// free Index so that Index matches its position.
					var items = JObject.Parse(responseBody)["data"].Children().ToList();
					countNewRequest = items.Count;
					foreach (var item in items)
					{
						var invoiceItem = JsonConvert.DeserializeObject<InvoiceItemViewModel>(item.ToString());
						invoiceItem.Index = Items.Count;
						Items.Add(invoiceItem);
					} 
					NotifyPropertyChanged(nameof(Items)); 
					// Only the first line is read for the paper total, and only when it names a
					// PDF and carries a positive amount; otherwise TotalInvoice keeps its current
					// value.
					if (Items.Count > 0)
					{
						var item = Items.ElementAt(0);
						if (!string.IsNullOrEmpty(item.PdfFile) && item.TotalAmountFromInvoiceRipper > 0)
						{ 
							TotalInvoice = item.TotalAmountFromInvoiceRipper;
						}
					}
					// Metadata is fetched once per view model. When none comes back, the checks
					// are reset, and a stock id of -1 means no temperature product. Each line keeps
					// the checked state of its own metadata.
					if (_metadata == null)
					{
						_metadata = await StockReceiveRepository.GetProformaInvoiceMetaData(ProformaInvoice.ProformaInvoiceId);
						if (_metadata != null)
						{
							CheckedTemparature = _metadata.IsCheckedTemperatures;
							PersonName = _metadata.InputPersonName ?? "";
							if (_metadata.ProductTemperatures != null && _metadata.ProductTemperatures.Count > 0)
							{
								var temperature = _metadata.ProductTemperatures[0];
								CheckedTemperatureNumber = temperature.ProductTemperature;
								CheckedTemperatureStockId = temperature.StockSupplierId;
							}
							else
							{
								CheckedTemperatureNumber = 0;
								CheckedTemperatureStockId = -1;
							}
						}
						else {
							CheckedTemparature = false;
							CheckedTemperatureNumber = 0;
							CheckedTemperatureStockId = -1;
						}
					}
					// A name from metadata is kept; the local user's full name is used only when
					// it is empty or blank.
					if (string.IsNullOrWhiteSpace(PersonName))
					{
						// set full name
						PersonName = await LocalData.GetFullname();
					}
					if (ShowIndicator != null)
						ShowIndicator(false);
				}, () =>
				{
					// The failure callback only hides the indicator; Items stays as it was.
					if (ShowIndicator != null)
						ShowIndicator(false);
				});
		}
		protected async void CheckProformaInvoice()
		{
			await StockReceiveRepository.GetProformaInvoice(ProformaInvoice.ProformaInvoiceId, (string responseBody) =>
				{
					var jObject = JObject.Parse(responseBody);
					// The message object's IsSuccess flag decides between loading the lines and
					// leaving for the root page with the server's Info text as an error toast.
					if (jObject["message"]["IsSuccess"].ToObject<bool>())
					{
						// Loading detail
						GetInvoiceDetails();
					}
					else
					{ 
						// Back to root page
						Routing.NavPage.PopToRootAsync();
						// The pop above is not awaited, so this toast is shown while navigation is
						// still under way.
						Toaster.Toast(jObject["message"]["Info"].ToObject<string>(), ToastType.Error);
					}
				});
		}
		public bool CreateInvoiceItem(ObservableCollection<InvoiceItemViewModel> items, StockReceiveSaveRequest saveRequest)
		{
			var noParkItem = true;
			foreach (var item in items)
			{
				var invoiceDetail = new StockReceiveSaveItemRequest()
				{
					InvoiceDetailId = item.ProformaInvoiceDetailId,
					InvoiceDetailCost = item.SupplierCost,
					InvoiceDetailTax = item.InvoiceDetailTax,
					InvoiceDetailSubtotal = item.SubTotal,
					DiscountPercentage = item.DiscountPercentage,
					StockDesc = item.StockDesc,
					StockId = item.StockId,
					StockQty = item.StockQty,
					StockSupplierId = item.StockSupplierId
				};
				var itemMetaData = item.MetaData;
				var status = "";
				// Parked takes precedence over checked: a line both parked and checked is sent as
				// PARKED, and one with neither as NONE.
				if (!item.IsParked && !item.IsChecked)
				{
					status = "NONE";
				}
				else
				if (item.IsParked)
				{
					status = "PARKED";
				}
				else
				if (item.IsChecked)
				{
					status = "CHECKED";
				}
				// updating metadata
				if (!String.IsNullOrEmpty(itemMetaData))
				{
					// Metadata already on the line keeps its other keys and only has status
					// replaced or added; a line with none gets a new object holding only status.
					var jObject = JObject.Parse(itemMetaData);
					JToken value;
					jObject.TryGetValue("status", out value);
					if (value != null)
					{
						jObject["status"] = status;
					}
					else
					{
						jObject.Add("status", status);
					}
					invoiceDetail.MetaData = JsonConvert.SerializeObject(jObject);
				}
				else
				{
					var newMetadataItem = new JObject();
					newMetadataItem.Add("status", status);
					invoiceDetail.MetaData = JsonConvert.SerializeObject(newMetadataItem);
				}

				saveRequest.Items.Add(invoiceDetail);
				if (item.IsParked)
				{
					noParkItem = false;
				}
			}
			// True only when no line is parked; Save uses it to choose where to navigate after
			// saving.
			return noParkItem;
		}
		public async Task Save(Action<string> callback = null)
		{
			if (String.IsNullOrWhiteSpace(InvoiceNumber))
			{
				Toaster.Toast("Invoice number can't be empty", ToastType.Error);
				if (callback != null)
				{
					// The callback receives "show" only for a missing invoice number; the later
					// checks just toast and return.
					callback("show");
				}
				return;
			}
			// The tolerance absorbs floating-point error: a TotalAdjusted of 104.9999 against a
			// paper total of 105 passes, while 104.99 does not.
			if (Math.Abs(TotalAdjusted - TotalInvoice) >= 0.001)
			{
				Toaster.Toast("Total from paper invoice does not match actual invoice", ToastType.Error);
				return;
			}
			var hasItemInList = false;
			foreach (var item in Items)
			{
				if (item.IsChecked || item.IsParked)
				{
					hasItemInList = true;
				}
			}
			if (!hasItemInList)
			{
				Toaster.Toast("Please check off/park at least one item to proceed further.", ToastType.Warning);
				return;
			}
			var saveRequest = new StockReceiveSaveRequest()
			{
				Discount = Discount,
				FreightIncludeGST = Freight,
				InvoiceNo = InvoiceNumber,
				OverrideTotalTax = false,
				TotalTax = TotalTax,
				TotalAmountOnPaper = TotalInvoice,
				SupplierId = ProformaInvoice.SupplierId,
				InvoiceDate = ProformaInvoice.InvoiceDate,
				InvoiceId = ProformaInvoice.ProformaInvoiceId,
				IsReturned = ProformaInvoice.IsReturned
			};
			var noParkItem = CreateInvoiceItem(Items, saveRequest);
			#region Call REST to update and create order
			if (_metadata == null)
			{
				_metadata = new StockReceiveMetadataResponse();
			}

			_metadata.CheckedAllGoodsHaveBeenReceived = CheckedAllItems;
			_metadata.IsCheckedTemperatures = CheckedTemparature;
			// Only the first temperature entry is written, so one product temperature is kept;
			// when the box is unchecked, any temperatures already held are sent as they are.
			if (CheckedTemparature)
			{
				if (_metadata.ProductTemperatures == null)
				{
					_metadata.ProductTemperatures = new List<StockReceiveMetadataProductTemperatureResponse>();
				}
				if (_metadata.ProductTemperatures.Count < 1)
				{
					_metadata.ProductTemperatures.Add(new StockReceiveMetadataProductTemperatureResponse()
					{
						StockSupplierId = CheckedTemperatureStockId,
						ProductTemperature = CheckedTemperatureNumber
					});
				}
				else
				{
					_metadata.ProductTemperatures[0].ProductTemperature = CheckedTemperatureNumber;
					_metadata.ProductTemperatures[0].StockSupplierId = CheckedTemperatureStockId;
				}
			}
			_metadata.InputPersonName = PersonName;
			// With parked lines the root page is flagged for refresh and this page is popped;
			// otherwise the comparing screen is pushed, initialised with the same proforma
			// invoice.
			await StockReceiveRepository.SaveProformaInvoice(saveRequest, _metadata, async () =>
				{
					Toaster.Toast("Proforma invoice saved successfully", ToastType.Success);
					if (!noParkItem)
					{
						Routing.SetRootPageForRefresh(true);
						// Back to invoice page
						await Routing.NavPage.PopAsync();
					}
					else
					{
						// Go to comparing price page
						await Navigation.PushAsync(
							ViewFactory.CreatePage(typeof(StockReceiveComparingViewModel), (vm, page) => (vm as StockReceiveComparingViewModel).Init(ProformaInvoice)) as StockReceiveComparing, true
						);
					}
				});
					#endregion
		}
		public void IncreaseStockQuantityByIndex(int index)
		{
			if (Items.Count > index)
			{
				Items[index].StockQty += 1;
			}
			// Totals are recomputed even when the index is out of range and nothing changed.
			UpdateTotalPriceAndTotalTax();
		}
		public void DecreaseStockQuantityByIndex(int index, Action finishAction)
		{
			if (Items.Count > index)
			{
				Items[index].StockQty -= 1;
				// Quantity never goes below 0, so decreasing a line already at 0 leaves it at 0.
				if (Items[index].StockQty < 0)
				{
					Items[index].StockQty = 0;
				}
				UpdateTotalPriceAndTotalTax();
			}
		}
		public void RemoveInvoiceItem(InvoiceItemViewModel item, Action finishAction)
		{
			var indexOfItem = Items.IndexOf(item);
			if (indexOfItem >= 0)
			{
				Items.RemoveAt(indexOfItem);
				// Later lines shift down one place, so their Index is lowered to keep it equal to
				// their position; finishAction runs once the last line is removed.
				for (var j = indexOfItem; j < Items.Count; j++)
				{
					Items[j].Index -= 1;
				}
				if (Items.Count <= 0)
				{
					finishAction();
				}
			}
			UpdateTotalPriceAndTotalTax();
		}
		public void OnStockAdded(StockResponse stock)
		{
			foreach (var item in Items)
			{
				// A line with the same supplier stock code is incremented instead of duplicated;
				// only a new code appends a line with quantity 1 and no discount.
				if (item.SupplierStockCode == stock.SupplierStockCode)
				{
					item.StockQty += 1;
					UpdateTotalPriceAndTotalTax();
					return;
				}
			}
			Items.Add(new InvoiceItemViewModel()
			{
				DiscountPercentage = 0,
				SupplierCost = stock.SupplierCost,
				StockDesc = stock.StockDesc,
				StockSupplierId = stock.StockSupplierId,
				StockUnit = stock.StockUnit,
				StockUnitOfMeasurementName = stock.UnitOfMeasurementName,
				SupplierStockCode = stock.SupplierStockCode,
				StockQty = 1,
				Index = Items.Count
			});
			UpdateTotalPriceAndTotalTax();
		}
		public async void GetPDFLink(Action<string> success)
		{
			string link = await StockReceiveRepository.GetPDFLink(ProformaInvoice.ProformaInvoiceId);
			// A null or empty answer leaves PDFLink unchanged and skips success; success is called
			// before PDFLink is stored.
			if (!string.IsNullOrEmpty(link))
			{
				success(link);
				PDFLink = link;
			}
		}

		public override void OnViewAppearing()
		{
			base.OnViewAppearing();
		}
	}
}
