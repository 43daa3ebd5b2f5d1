/*
 * Shared header for stock orders and receipts: id, numbers, date, supplier, total, template flag
 * and name, status, outlet and creator. StockOrderId is the SQLite primary key, so each cached row
 * is keyed by it.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace BraneTro.Models.Response
{
    public class BaseOrderResponse
    {
        [PrimaryKey]
        public int StockOrderId { get; set; }

        public string SupplierReferenceOrderNumber { get; set; }

        public DateTime StockOrderDate { get; set; }

        public string StockOrderNo { get; set; }

        public int SupplierId { get; set; }

        public string SupplierName { get; set; }

        public double StockOrderTotal { get; set; }

        public string TemplateName { get; set; }

        /// <summary>
        /// A public field, not a property: Json.NET still fills it, but sqlite-net builds columns
        /// from properties, so the lines are not stored with the order row.
        /// </summary>
        public List<StockOrderItemResponse> items;

        public bool IsTemplate { get; set; }

        public string Status { get; set; }

        public string OutletName { get; set; }

        /// <summary>
        /// Nullable, so an order with no creation time keeps null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? CreatedDate { get; set; }

        public string CreatedBy { get; set; }
    }
}
