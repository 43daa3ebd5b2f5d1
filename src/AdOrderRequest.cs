/*
 * Builds an advertisement order payload in two parts. OrderWrapper copies the supplier fields and
 * turns each advertised product into a StockOrder line. AdsOrderWrapper copies the customer's
 * contact details from a UserInfo. The parameterless constructors leave most fields at their
 * defaults for callers that fill them in later.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BraneTro;

namespace BraneTro
{
    public class AdOrderRequest
    {
        public OrderWrapper orderWrapper { get; set; }
        public AdsOrderWrapper adsOrderWrapper { get; set; }
        private Task<UserInfo> userinfo;
        /// <summary>
        /// Both wrappers are built from the same advertisement, so they share its AdvId.
        /// </summary>
        public AdOrderRequest(Advertisement ad, UserInfo userinfo)
        {

            orderWrapper = new OrderWrapper(ad);
            adsOrderWrapper = new AdsOrderWrapper(ad, userinfo);
        }
        public AdOrderRequest()
        {
        }
    }

    public class StockOrder
    {
        /// <summary>
        /// Copies product fields one-to-one. AdvProductAmount fills both stockUnit and
        /// stockSupplierSellingUnit, and AdvProductPrice fills both the supplier cost and the order
        /// cost. Quantity, subtotal and notes stay at their defaults.
        /// </summary>
        public StockOrder(APIProductAd item)
        {
            stockGUID = item.AdvProductId;
            stockCode = item.AdvProductCode;
            stockDesc = item.AdvProductName;
            stockUnit = item.AdvProductAmount;
            stockUnitOfMeasurement = item.AdvProductUnit;
            stockSupplierCost = item.AdvProductPrice;
            stockSupplierSellingUnit = item.AdvProductAmount;
            stockSupplierUnitMeasurement = item.AdvProductPackageType;
            stockOrderCost = item.AdvProductPrice;
        }

        public StockOrder() { }

        public string stockGUID { get; set; }
        public string stockCode { get; set; }
        public string stockDesc { get; set; }
        public double stockUnit { get; set; }
        public string stockUnitOfMeasurement { get; set; }
        public double stockSupplierCost { get; set; }
        public double stockSupplierSellingUnit { get; set; }
        public string stockSupplierUnitMeasurement { get; set; }
        public double stockOrderCost { get; set; }
        public double stockQty { get; set; }
        public double stockOrderSubtotal { get; set; }
        public string notes { get; set; }
    }

    public class OrderWrapper
    {
        public string advertisementId { get; set; }
        public string supplierGUID { get; set; }
        public string supplierName { get; set; }
        public string supplierABNNo { get; set; }
        public string supplierWebsite { get; set; }
        public double stockOrderTotal { get; set; }
        public string stockOrderNo { get; set; }
        public int userId { get; set; }

        public List<StockOrder> stockOrders { get; set; }

        /// <summary>
        /// Chaining to this() stamps stockOrderNo before the supplier fields are copied.
        /// stockOrderTotal and userId are left at 0.
        /// </summary>
        public OrderWrapper(Advertisement ad) : this()
        {
            advertisementId = ad.AdvId;
            supplierGUID = ad.AdvSupplierId;
            supplierName = ad.AdvSupplierCompany;
            supplierABNNo = ad.AdvSupplierABNNo;
            supplierWebsite = ad.AdvProLink;
            stockOrders = new List<StockOrder>();
            // One StockOrder per advertised product. An empty product list gives an empty order,
            // and a null list throws here.
            foreach (var item in ad.APIProductAds)
            {
                stockOrders.Add(new StockOrder(item));
            }
        }
        public OrderWrapper()
        {
            // The order number is the local time as an 18-digit string: four-digit year, then two
            // digits each for month, day, hour, minute and second, then four digits of fractional
            // seconds.
            stockOrderNo = DateTime.Now.ToString("yyyyMMddHHmmssffff");
        }
    }

    public class OrderLine
    {
        public string productId { get; set; }
        public double orderLineQuantity { get; set; }
        public double orderLineUnitPrice { get; set; }
        public double orderLineTotalPrice { get; set; }
    }

    public class AdsOrderWrapper
    {
        public string orderCusName { get; set; }
        public string orderCusPhone { get; set; }
        public string orderCusCompany { get; set; }
        public string orderCusEmail { get; set; }
        public string orderCusAddress { get; set; }
        public string orderNotes { get; set; }
        public string advertisementId { get; set; }

        public double orderTotalPrice { get; set; }
        /// <summary>
        /// The initializer runs for both constructors, so OrderLines is never null on a new
        /// instance.
        /// </summary>
        public List<OrderLine> OrderLines { get; set; } = new List<OrderLine>();

        /// <summary>
        /// Phone, notes and total price are not copied and stay null or 0. A null userInfo throws
        /// on the first field read.
        /// </summary>
        public AdsOrderWrapper(Advertisement ad, UserInfo userInfo) : this()
        {
            advertisementId = ad.AdvId;
            orderCusName = userInfo.FullName;
            orderCusCompany = userInfo.CompanyName;
            orderCusEmail = userInfo.Email;
            orderCusAddress = userInfo.Address;
            advertisementId = ad.AdvId;

        }

        public AdsOrderWrapper()
        {
        }
    }
}
