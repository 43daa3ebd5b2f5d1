/*
 * Keeps stock orders, their line items, order templates, par stock and whiteboard orders in the
 * local SQLite database from OrderDatabase.GetConnection, so ordering can go on while the device
 * is offline. Orders made here get a negative id built from the clock and the status
 * OFFLINE_ORDER, which sets them apart from downloaded orders; SaveStockOrders keeps every row
 * with an id below -1 when it refreshes the table. The list reads load all matching rows, sort
 * them in memory where needed and return one page chosen by start and limit, sometimes wrapped as
 * view models. Line items and whiteboard details point to their parent by a stored order id, so
 * saves and deletes handle parent and children together.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Service;
using BraneTro.ViewModels;
using Newtonsoft.Json.Linq;
using SQLite;

namespace BraneTro
{
    public class OfflineStockOrderRepository
    {
        #region Instance

        private static OfflineStockOrderRepository _instance;

        /// <summary>
        /// Created on first access. The private constructor makes this property the only way to get
        /// an instance, so all callers share one repository.
        /// </summary>
        public static OfflineStockOrderRepository Instance
        {
            get
            {
                if (_instance == null) {_instance = new OfflineStockOrderRepository();}
                return _instance;
            }
        }

        private OfflineStockOrderRepository()
        {
        }

        #endregion

        #region Properties

        public bool IsAvailable { get; set; }

        #endregion

        #region Par Managment Orders

        /// <summary>
        /// Loads every stock row in the category and then pages in memory. For example, 30 rows
        /// with start 20 and limit 1000 cut the limit to 10 and return rows 20 to 29.
        /// </summary>
        public async Task<List<StockResponse>> GetStockByCategory(string stockCategoryName, int start = 0, int limit = 1000)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            // Creating the table first lets this read run before any stock has been saved.
            await db.CreateTableAsync<StockResponse>();
            List<StockResponse> allStock = await db.Table<StockResponse>().Where(x => x.StockCategoryName == stockCategoryName).ToListAsync();
            // A start past the end gives an empty list. A start equal to the count passes this
            // check, and GetRange then returns an empty range.
            if (start > allStock.Count)
                return new List<StockResponse>();

            if (start + limit > allStock.Count)
                limit = allStock.Count - start;

            return allStock.GetRange(start, limit);
        }

        #endregion

        #region Stock Order Methods

        /// <summary>
        /// TResult only chooses how the page is shaped. For StockOrderDetailItemViewModel, each
        /// item is wrapped in that view model, which fits in the list because it is a
        /// StockOrderItemResponse.
        /// </summary>
        public async Task<List<StockOrderItemResponse>> GetOrderItems<TResult>(int orderId, int start = 0, int limit = 1000, bool callFromTemplate = false)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            List<StockOrderItemResponse> allItems = await db.Table<StockOrderItemResponse>().ToListAsync();
            List<StockOrderItemResponse> items = await db.Table<StockOrderItemResponse>().Where(x => x.StockOrderId == orderId).ToListAsync();

            // Compares y with x, so items run in descending StockDesc order and each page follows
            // that order.
            items.Sort((x, y) =>
            {
                return y.StockDesc.CompareTo(x.StockDesc);
            });

            if (start > items.Count)
                return new List<StockOrderItemResponse>();

            if (start + limit > items.Count)
                limit = items.Count - start;

            List<StockOrderItemResponse> filteredItems = items.GetRange(start, limit);

            if (typeof(TResult) == typeof(StockOrderDetailItemViewModel))
            {
                var converted = new List<StockOrderItemResponse>();
                foreach (var filtem in filteredItems)
                {
                    converted.Add(new StockOrderDetailItemViewModel(filtem));
                }
                filteredItems = converted;
            }
            return filteredItems;
        }

        /// <summary>
        /// The order must already be stored, because GetAsync throws for an unknown id and the
        /// success callback is then never reached.
        /// </summary>
        public async Task UpdateMultiSupplierOrderStatus(int stockOrderId, Action successAction, Action failAction)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            StockOrderResponse order = await db.GetAsync<StockOrderResponse>(stockOrderId);

            order.ReconnectAction = OrderReconnectAction.SaveAndAddToWhiteboard;
            await db.UpdateAsync(order);
            successAction?.Invoke();
        }

        /// <summary>
        /// The keyword is matched against SupplierName ignoring case, and an empty keyword matches
        /// every order.
        /// </summary>
        public async Task<List<StockOrderResponse>> GetStockOrders<T>(int start = 0, int limit = 22, int searchType = -1, string keyWord = "", bool offlineOnly = false, Action successAction = null, Action failAction = null)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            await db.CreateTableAsync<StockOrderResponse>();
            List<StockOrderResponse> orderList = await db.Table<StockOrderResponse>().Where(x => x.SupplierName.ToLower().Contains(keyWord.ToLower())).ToListAsync();
            // This filter runs in memory on the rows the keyword query returned.
            if (offlineOnly)
            {
                orderList = orderList.Where(x => x.Status == "OFFLINE_ORDER").ToList();
            }

            if (start > orderList.Count)
                return new List<StockOrderResponse>();

            if (start + limit > orderList.Count)
                limit = orderList.Count - start;

            // Newest StockOrderDate first. The page is cut after sorting, so start counts from the
            // newest order.
            orderList.Sort((x, y) =>
            {
                return y.StockOrderDate.CompareTo(x.StockOrderDate);
            });

            List<StockOrderResponse> filteredOrders = orderList.GetRange(start, limit);

            // Each order in the page is turned into a view model through
            // StockOrderItemViewModel.GetVM, and the time the conversion takes is logged.
            if (typeof(T) == typeof(StockOrderItemViewModel))
            {
                var converted = new List<StockOrderResponse>();
                var sw = new Stopwatch();
                sw.Start();
                foreach (var order in filteredOrders)
                {
                    var newOrder = StockOrderItemViewModel.GetVM(order);

                    converted.Add(newOrder);
                }
                Toaster.Log("Converting " + filteredOrders.Count + " orders took: " + sw.Elapsed);
                filteredOrders = converted;
            }
            return filteredOrders;
        }

        public async Task<StockOrderResponse> GetStockOrderById(int id)
        {
            // GetAsync throws when no order has this id.
            return await (await OrderDatabase.GetConnection()).GetAsync<StockOrderResponse>(id);
        }

        public async Task<int> UpdateStockOrder(StockOrderResponse order)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            // Inserts a new id and replaces an existing one, then hands back the id the order
            // carries.
            await db.InsertOrReplaceAsync(order);
            return order.StockOrderId;
        }

        public async Task<bool> SaveStockOrders(List<StockOrderResponse> orders, bool clearOld = true, bool clearOffline = false)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            await db.CreateTableAsync<StockOrderResponse>();

            // Downloaded orders are swapped out, but offline ones (ids below -1) are read first,
            // the table is dropped and recreated, and they are written back before the new list is
            // merged in.
            if (clearOld)
            {
                //check for offline orders first, they should be preserved
                List<StockOrderResponse> offlineOrders = await db.Table<StockOrderResponse>().Where(x => x.StockOrderId < -1).ToListAsync();
                await db.DropTableAsync<StockOrderResponse>();
                await db.CreateTableAsync<StockOrderResponse>();
                await db.InsertAllAsync(offlineOrders);
            }


            // Insert-or-replace means an incoming order with the same id as a kept row overwrites
            // it.
            foreach (StockOrderResponse order in orders)
            {
                await db.InsertOrReplaceAsync(order);
            }
            
            return true;
        }

        public async Task<bool> SaveStockOrderTemplates(List<OrderTemplateResponse> templates, bool clearOld = true)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            // With clearOld, templates are replaced wholesale, so an empty list leaves the table
            // empty; without it, stored templates stay and one with the same id is replaced.
            if (clearOld)
                await db.DropTableAsync<OrderTemplateResponse>();
            await db.CreateTableAsync<OrderTemplateResponse>();

            await db.InsertAllAsync(templates, "OR REPLACE");

            return true;
        }

        public async Task<List<OrderTemplateResponse>> GetStockOrderTemplates(string keyword = "")
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            await db.CreateTableAsync<OrderTemplateResponse>();

            // The keyword is matched against TemplateName ignoring case, and an empty keyword
            // returns every template.
            return await db.Table<OrderTemplateResponse>().Where(x => x.TemplateName.ToLower().Contains(keyword.ToLower())).ToListAsync();
        }

        /// <summary>
        /// Builds an offline order from the request lines and stores the order, then its items. The
        /// supplier name comes from the supplier repository when supplierId is positive, and is
        /// Multi-supplier otherwise.
        /// </summary>
        internal async Task CreateOfflineStockOrder(DateTime orderDate, List<StockOrderSaveItemRequest> items, int stockOrderId, string stockOrderNo, int proformaInvoiceId, bool isTemplate, string templateName, int supplierId, Action<int> successAction = null, Action <JObject> failAction = null)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            string supplierName = supplierId > 0 ? (await OfflineSupplierRepository.Instance.GetSupplierById(supplierId)).SupName : "Multi-supplier";
            double tot = 0;
            var dbitems = new List<StockOrderItemResponse>();

            // 0 and -1 mean a new order. The id becomes the negated MMddHHmmss of now: at 14:07:09
            // on 5 March the text 0305140709 parses to 305140709, which gives -305140709.
            if (stockOrderId == 0 || stockOrderId == -1)
            {
                int.TryParse(DateTime.Now.ToString("MMddHHmmss"), out stockOrderId);
                stockOrderId = 0 - stockOrderId;
            }

            foreach (StockOrderSaveItemRequest i in items)
            {
                // The order total is the sum of the line subtotals; lines of 12.5 and 7.5 give 20.
                tot += i.StockOrderSubtotal;
                var item = new StockOrderItemResponse
                {
                    StockOrderDetailId = i.StockOrderDetailId,
                    StockQty = i.StockQty,
                    StockOrderCost = i.StockOrderCost,
                    StockOrderSubtotal = i.StockOrderSubtotal,
                    StockSupplierId = i.StockSupplierId,
                    Notes = i.Notes,
                    StockDesc = i.StockDesc,
                    StockOrderId = stockOrderId,
                    _id = i._id,
                };
                dbitems.Add(item);
            }

            // Status OFFLINE_ORDER is the value GetStockOrders filters on when offlineOnly is set.
            var stockorder = new StockOrderResponse
            {
                StockOrderDate = orderDate,
                SupplierName = supplierName,
                StockOrderTotal = tot,
                TemplateName = templateName,
                CreatedBy = await LocalData.GetFullname(),
                CreatedDate = DateTime.Now,
                IsTemplate = isTemplate,
                OutletName = await LocalData.GetOutletName(),
                Status = "OFFLINE_ORDER",
                SupplierId = supplierId,
                StockOrderId = stockOrderId,
                StockOrderNo = stockOrderNo,
                ParLevel = -1,
                items = dbitems,
            };

            
            await db.CreateTableAsync<StockOrderResponse>();
            await db.InsertOrReplaceAsync(stockorder);
            // An order saved again replaces its lines rather than adding them a second time.
            await db.Table<StockOrderItemResponse>().DeleteAsync(x => x.StockOrderId == stockOrderId);
            // Items are written only after their old lines for this id have been removed.
            await SaveStockOrderItems(dbitems);
            Toaster.Toast("Order Saved To This Device. You need to Go Online to save to BraneTro", ToastType.Success);
            successAction?.Invoke(stockOrderId);
        }

        /// <summary>
        /// Items with a positive _id replace the stored row with that key, and the rest go through
        /// a plain insert. The number of rows written is logged, and the result is true whenever no
        /// insert throws.
        /// </summary>
        public async Task<bool> SaveStockOrderItems(List<StockOrderItemResponse> items)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            int added = 0;
            foreach (StockOrderItemResponse item in items)
            {
                if (item._id > 0)
                {
                    added += await db.InsertOrReplaceAsync(item);
                }
                else
                {
                    added += await db.InsertAsync(item);
                }
            }
            Toaster.Log(added + " rows inserted");
            return true;
        }

        /// <summary>
        /// Loads every whiteboard order, then runs one query per order to attach the details whose
        /// whiteboardStockItemRequestId matches its id.
        /// </summary>
        public async Task<List<WhiteboardStockItemRequest>> GetWhiteboardOrders()
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            List<WhiteboardStockItemRequest> orders = await db.Table<WhiteboardStockItemRequest>().ToListAsync();
            foreach (WhiteboardStockItemRequest order in orders)
            {
                List<WhiteboardStockItemDetailsRequest> details =
                    await db.Table<WhiteboardStockItemDetailsRequest>().Where(x => x.whiteboardStockItemRequestId == order.id).ToListAsync();
                order.whiteboardStockOrderDetails = details;
            }

            return orders;
        }

        public async Task DeleteOfflineOrder(int stockOrderId)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            try
            {
                // GetAsync throws when the id is not stored. The catch turns that into a log
                // entry, so deleting a missing order does nothing. Its lines go with it.
                StockOrderResponse item = await db.GetAsync<StockOrderResponse>(stockOrderId);
                await db.DeleteAsync(item);
                await db.Table<StockOrderItemResponse>().DeleteAsync(x => x.StockOrderId == stockOrderId);
            }
            catch (Exception e)
            {
                Toaster.Log("Can't delete, doesn't exist");
                Toaster.Log(e);
            }

        }

        /// <summary>
        /// Removes a whiteboard order and its details. A missing id makes GetAsync throw, and the
        /// catch turns that into a log entry.
        /// </summary>
        public async Task DeleteWhiteboardOrder(int stockOrderId)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            try
            {
                WhiteboardStockItemRequest item = await db.GetAsync<WhiteboardStockItemRequest>(stockOrderId);
                await db.DeleteAsync(item);
                await db.Table<WhiteboardStockItemDetailsRequest>().DeleteAsync(x => x.whiteboardStockItemRequestId == stockOrderId);
            }
            catch (Exception e)
            {
                Toaster.Log("Can't delete me");
                Toaster.Log(e);
            }

        }

        /// <summary>
        /// New whiteboard orders, with id 0 or -1, get the same negative id built from the clock as
        /// CreateOfflineStockOrder gives.
        /// </summary>
        internal async Task<bool> CreateOfflineWhiteboardOrder(WhiteboardStockItemRequest data)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();

            int orderId = data.id;
            if (orderId == 0 || orderId == -1)
            {
                int.TryParse(DateTime.Now.ToString("MMddHHmmss"), out orderId);
                orderId = 0 - orderId;
            }
            data.id = orderId;

            await db.InsertAsync(data);
            // Each detail gets the final id before it is inserted, so GetWhiteboardOrders and
            // DeleteWhiteboardOrder can find it later.
            foreach (WhiteboardStockItemDetailsRequest d in data.whiteboardStockOrderDetails)
            {
                d.whiteboardStockItemRequestId = data.id;
            }
            await db.InsertAllAsync(data.whiteboardStockOrderDetails);
            return true;
        }

        /// <summary>
        /// Marks the stored order to be sent as a requisition on reconnect, then passes a message
        /// to success. GetAsync throws for an unknown id, and the success callback is then never
        /// reached.
        /// </summary>
        internal async Task UpdateRequisitionOrderStatus(int stockOrderId, Action<string> success, Action<string> failure)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            StockOrderResponse order = await db.GetAsync<StockOrderResponse>(stockOrderId);

            order.ReconnectAction = OrderReconnectAction.SendRequisition;
            await db.UpdateAsync(order);
            success.Invoke("Requisition order will send when next online");
        }

        #endregion
    }
}
