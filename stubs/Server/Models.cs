// Stand-in for the app's web API server: the records kept in memory (seed data and what the app sends).
namespace BraneTro.Server
{
    public class User
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int RegistrationId { get; set; }
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string DataBaseName { get; set; }
        public int OutletId { get; set; }
        public List<string> Features { get; set; } = new();
        public string FullName => $"{FirstName} {LastName}";
    }

    public class Outlet
    {
        public int OutletId { get; set; }
        public string UniqueId { get; set; }
        public string DisplayOutletName { get; set; }
        public string OutletName { get; set; }
        public string ParentOutletName { get; set; }
        public int OutletLevel { get; set; }
    }

    public class Supplier
    {
        public int SupId { get; set; }
        public int SupFolderId { get; set; }
        public string SupName { get; set; }
        public string AbnNo { get; set; }
        public string AccNo { get; set; }
        public string Website { get; set; }
        public int PaymentTerm { get; set; }
        public int DefaultStockCategoryId { get; set; }
        public string OrderingPageView { get; set; }
        public bool IsDirectOrderSupplier { get; set; }
        public bool IsRequisitionSupplier { get; set; }
        public int RequisitionSupplierOutletId { get; set; }
        public bool IsLockedInPricing { get; set; }
        public double DefaultDiscountPercentage { get; set; }
    }

    public class SupplierContact
    {
        public int ContactId { get; set; }
        public string ContactFirstName { get; set; }
        public string PhoneNo { get; set; }
        public string Phone2 { get; set; }
        public string Phone3 { get; set; }
        public string FaxNo { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public bool IsPrimary { get; set; }
        public string Notes { get; set; }
        public int SupplierId { get; set; }
        public bool IsActive { get; set; }
        public int OutletId { get; set; }
    }

    public class StockCategory
    {
        public int StockCategoryId { get; set; }
        public string StockCategoryName { get; set; }
        public int? StockCategoryMediaId { get; set; }
    }

    public class Stock
    {
        public int StockId { get; set; }
        public string StockCode { get; set; }
        public string StockDesc { get; set; }
        public int StockCategoryId { get; set; }
        public int UnitOfMeasurementId { get; set; }
        public double StockUnit { get; set; }
        public double StockParLevel { get; set; }
        public double StockWastage { get; set; }
        public bool IsGstApplied { get; set; }
        public bool IsNonFoodItem { get; set; }
        public bool IsActive { get; set; }
    }

    // One supplier's offer of a stock item: its code, price and the pack it is sold in.
    public class StockSupplier
    {
        public int StockSupplierId { get; set; }
        public int StockId { get; set; }
        public int SupplierId { get; set; }
        public string SupplierStockCode { get; set; }
        public double SupplierCost { get; set; }
        public double SupplierSellingUnit { get; set; }
        public int SupplierUOMId { get; set; }
    }

    public class Uom
    {
        public int UOMId { get; set; }
        public string UOMName { get; set; }
        public string UOMShortname { get; set; }
    }

    public class MeasurementConversion
    {
        public int ConvertFrom { get; set; }
        public int ConvertTo { get; set; }
        public double Multiplicator { get; set; }
    }

    public class Session
    {
        public string Token { get; set; }
        public User User { get; set; }
        public int OutletId { get; set; }
        public DateTime Created { get; set; }
    }

    public class SendEmailRequest
    {
        public string Recipients { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int StockOrderId { get; set; }
        public int CreditNoteProformaInvoiceId { get; set; }
        public string ReportCode { get; set; }
        public string RecordId { get; set; }
    }

    public class SentMail : SendEmailRequest
    {
        public int MailId { get; set; }
        public string UserName { get; set; }
        public int OutletId { get; set; }
        public DateTime SentAt { get; set; }
    }
}
