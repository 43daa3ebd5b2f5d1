/*
 * A supplier record that copies the listed fields from a server SupplierResponse and adds an
 * in-memory list of its stock items.
 */
using System.Collections.Generic;
using BraneTro.Models.Response;
using SQLite;
using Xamarin.Forms;

namespace BraneTro
{
    public class Supplier : SupplierResponse
    {

        public Supplier()
        {

        }

        /// <summary>
        /// Copies field by field; any SupplierResponse member not assigned here keeps its default
        /// value.
        /// </summary>
        public Supplier(SupplierResponse supplier)
        {
            AbnNo = supplier.AbnNo;
            AccNo = supplier.AccNo;
            DefaultDiscountPercentage = supplier.DefaultDiscountPercentage;
            DefaultStockCategoryId = supplier.DefaultStockCategoryId;
            IsDirectOrderSupplier = supplier.IsDirectOrderSupplier;
            IsLockedInPricing = supplier.IsLockedInPricing;
            IsRequisitionSupplier = supplier.IsRequisitionSupplier;
            OrderingPageView = supplier.OrderingPageView;
            PaymentTerm = supplier.PaymentTerm;
            RequisitionSupplierOutletId = supplier.RequisitionSupplierOutletId;
            SupFolderId = supplier.SupFolderId;
            SupId = supplier.SupId;
            SupName = supplier.SupName;
            Website = supplier.Website;
        }

        /// <summary>
        /// Starts as an empty list, so items can be added without a null check.
        /// </summary>
        public List<StockResponse> Stocks { get; set; } = new List<StockResponse>();
    }
}
