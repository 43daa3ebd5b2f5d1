/*
 * Data carriers for stock takes: the counted line with its stock, supplier, unit, quantities, cost
 * and barcodes, plus templates, categories, supplier contacts, outlets and stock value totals by
 * category. Only StockTakeDetailResponse computes anything, a packaging label built from three of
 * its fields. Two classes override ToString to give a name or an email.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace BraneTro.Models.Response
{
    public class StockTakeDetailResponse
    {

        public int Id { get; set; }
        public int StocktakeDetailId { get; set; }

        public int StockCategoryId { get; set; }
        public String StockCategoryName { get; set; }

        public int StockId { get; set; }
        public String StockCode { get; set; }
        public String StockDesc { get; set; }

        public double StockUnit { get; set; }
        public int StockUnitOfMeasurementId { get; set; }
        public String StockUnitOfMeasurementName { get; set; }

        public string SupplierUnitMeasurement { get; set; }

        public string UOMShortName { get; set; }

        public double QtyCount { get; set; }

        public double QtyCountByMeasurement { get; set; }

        public double StockParLevel { get; set; }

        public int SupplierId { get; set; }
        public string SupplierName { get; set; }

        public int StockSupplierId { get; set; }

        public double StocktakeDetailCost { get; set; }

        public string BarCode { get; set; }


        /// <summary>
        /// Starts empty, so items can be added without a null check; BarCode is a separate single
        /// value.
        /// </summary>
        public List<String> barcodes { get; set; } = new List<String>();

        public string OrderNumber { get; set; }

        public string Packaging {
            get {
                // Example: "Box", 12 and "kg" give "Box (12 kg)". A null string prints as nothing,
                // and StockUnit is formatted with the current culture.
                return String.Format("{0} ({1} {2})", SupplierUnitMeasurement, StockUnit, UOMShortName);
            }
        }

        public bool IsCurrentPosition { get; set; }

        public double SubTotal { get; set; }

        public string StockSupplierIdSeq { get; set; }

        public String StocktakeAreaIdSeq { get; set; }

    }

    public class StockTakeTemplateResponse {
        public int StocktakeTemplateId { get; set; }
        public string StocktakeTemplateName { get; set; }
        public DateTime DateCreated { get; set; }
        public string OutletName { get; set; }
        /// <summary>
        /// Kept as raw text; nothing here parses it.
        /// </summary>
        public string MetaData { get; set; }
    }

    public class StockCategoryResponse
    {
        public int StockCategoryId { get; set; }
        public String StockCategoryName { get; set; }
        public int? StockCategoryMediaId { get; set; }

        public int NumberOfStocks { get; set; }

        public override string ToString()
        {
            // Gives the name, or null when none is set.
            return StockCategoryName;
        }
    }

    public class SupplierContactResponse
    {
        /// <summary>
        /// SQLite primary key, so contacts are cached one row per ContactId.
        /// </summary>
        [PrimaryKey]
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

        public override string ToString()
        {
            // Gives the email, so a contact without one converts to null.
            return Email;
        }
    }

    public class OutletResponse
    {
        public string DisplayOutletName { get; set; }

        public int OutletId { get; set; }

        public string OutletName { get; set; }

        public string ParentOutletName { get; set; }

        public string UniqueId { get; set; }

        public int OutletLevel { get; set; }
    }

    public class StockTakeValueResponse
    {
        public double TotalStockValue { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null unless the JSON supplies it.
        /// </summary>
        public List<StockTakeCategoryValueResponse> Categories { get; set; }
    }

    public class StockTakeCategoryValueResponse
    {
        public int StockCategoryId { get; set; }

        public String StockCategoryName { get; set; }

        public double SumByCategory { get; set; }
    }
}
