/*
 * Holds the advertisement data received from the server, with its supplier, customer contact and
 * product list. AdvertisementOrder turns an advertisement into a supplier order made of
 * StockOrderWrapper lines, one per product. It uses the same field mapping as OrderWrapper, but
 * with capitalized property names.
 */
using System;
using System.Collections.Generic;
namespace BraneTro
{
	public class Advertisement
	{
		public string AdvId { get; set; }
		public string AdvTitle { get; set; }
		public string AdvDescription { get; set; }
		public string AdvImageUrl { get; set; }
		public string AdvVideoId { get; set; }
		public string AdvProLink { get; set; }
		/// <summary>
		/// Stored as a plain int code; nothing in this file interprets its values.
		/// </summary>
		public int AdvUploadType { get; set; }
		public string AdvSupplierId { get; set; }
		public string AdvSupplierCompany { get; set; }
		public string AdvSupplierABNNo { get; set; }
		public string AdvSupplierWebsite { get; set; }
		public string AdvOrderCusName { get; set; }
		public string AdvOrderCusPhone { get; set; }
		public string AdvOrderCusCompany { get; set; }
		public string AdvOrderCusEmail { get; set; }
		public string AdvOrderCusAddress { get; set; }
		public List<APIProductAd> APIProductAds { get; set; }
	}

	public class APIProductAd
	{
		public string AdvProductId { get; set; }
		public int AdvProductTypeId { get; set; }
		public string AdvProductTypeTitle { get; set; }
		public double AdvProductPrice { get; set; }
		public string AdvProductName { get; set; }
		public string AdvProductDescription { get; set; }
		public string AdvProductUnit { get; set; }
		public int AdvProductQuantity { get; set; }
		public double AdvProductTotal { get; set; }
		public string AdvProductCode { get; set; }
		/// <summary>
		/// Integer amount; the order mappings widen it to double for both unit fields.
		/// </summary>
		public int AdvProductAmount { get; set; }
		public string AdvProductPackageType { get; set; }
	}

	public class AdvertisementOrder
	{
		public string SupplierGUID { get; set; }
		public string SupplierName { get; set; }
		public string SupplierABNNo { get; set; }
		public string SupplierWebsite { get; set; }
		public double StockOrderTotal { get; set; }
		public string StockOrderNo { get; set; }
		public int UserId { get; set; }
		public List<StockOrderWrapper> StockOrders { get; set; }
		/// <summary>
		/// Only stamps the order number; the supplier fields and the StockOrders list stay null.
		/// </summary>
		public AdvertisementOrder()
		{
			StockOrderNo = DateTime.Now.ToString("yyyyMMddHHmmssffff");
		}

		/// <summary>
		/// Does not chain to the parameterless constructor, so it stamps the order number itself in
		/// the same 18-digit local-time format.
		/// </summary>
		public AdvertisementOrder(Advertisement ad)
		{
			StockOrderNo = DateTime.Now.ToString("yyyyMMddHHmmssffff");
			SupplierGUID = ad.AdvSupplierId;
			SupplierName = ad.AdvSupplierCompany;
			SupplierABNNo = ad.AdvSupplierABNNo;
			SupplierWebsite = ad.AdvProLink;
			StockOrders = new List<StockOrderWrapper>();
			// An empty product list yields no lines; a null list throws.
			foreach (APIProductAd apiProduct in ad.APIProductAds)
			{
				// The amount fills both unit fields and the price fills both cost fields.
				// StockQty, StockOrderSubtotal and Notes keep their defaults.
				StockOrders.Add(new StockOrderWrapper
				{
					StockGUID = apiProduct.AdvProductId,
					StockCode = apiProduct.AdvProductCode,
					StockDesc = apiProduct.AdvProductName,
					StockUnit = apiProduct.AdvProductAmount,
					StockUnitOfMeasurement = apiProduct.AdvProductUnit,
					StockSupplierCost = apiProduct.AdvProductPrice,
					StockSupplierSellingUnit = apiProduct.AdvProductAmount,
					StockSupplierUnitMeasurement = apiProduct.AdvProductPackageType,
					StockOrderCost = apiProduct.AdvProductPrice
				});
			}
		}

	}

	public class StockOrderWrapper
	{
		public string StockGUID { get; set; }
		public string StockCode { get; set; }
		public string StockDesc { get; set; }
		public double StockUnit { get; set; }
		public string StockUnitOfMeasurement { get; set; }
		public double StockSupplierCost { get; set; }
		public double StockSupplierSellingUnit { get; set; }
		public string StockSupplierUnitMeasurement { get; set; }
		public double StockOrderCost { get; set; }
		public double StockQty { get; set; }
		public double StockOrderSubtotal { get; set; }
		public string Notes { get; set; }

	}

}
