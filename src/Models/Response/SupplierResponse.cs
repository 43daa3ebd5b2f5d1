/*
 * A supplier with folder, name, account details, payment term, default category, ordering view,
 * requisition and direct-order flags, pricing lock and default discount. Also an observable
 * collection grouping suppliers under an initial string. SupId is the SQLite primary key.
 */
using System.Collections.Generic;
using SQLite;

namespace BraneTro.Models.Response
{
    public class SupplierResponse
    {
        [PrimaryKey]
        public int SupId { get; set; }
        public int SupFolderId { get; set; }
        public string SupName { get; set; }
        public string AbnNo { get; set; }
        public string AccNo { get; set; }
        public string Website { get; set; }
        public int PaymentTerm { get; set; }
        public int DefaultStockCategoryId { get; set; }

        /// <summary>
        /// Ignored by SQLite, so a cached supplier comes back with an empty list and its stock must
        /// be filled in separately. The initializer keeps the list from being null.
        /// </summary>
        [Ignore]
        public List<StockResponse> Stocks { get; set; } = new List<StockResponse>();  

        public string OrderingPageView { get; set; }

        public bool IsDirectOrderSupplier { get; set; }

        public bool IsRequisitionSupplier { get; set; }

        public int RequisitionSupplierOutletId { get; set; }

		public bool IsLockedInPricing { get; set; }

		public double DefaultDiscountPercentage { get; set; }
    }

    public class SupplierGroupResponse : System.Collections.ObjectModel.ObservableCollection<SupplierResponse>
    {
        public string Initial { get; set; }

        public SupplierGroupResponse(string initial)
        {
            this.Initial = initial;
        }
    }
}
