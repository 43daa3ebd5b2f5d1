/*
 * Defines the whiteboard stock request types stored through SQLite, plus request and response
 * shapes. A header row is keyed by id, and each detail row has an auto-increment _id and points
 * back to its header through whiteboardStockItemRequestId.
 */
using System;
using SQLite;
using System.Collections.Generic;

namespace BraneTro
{
	public class WhiteBoardAddStockResponse
	{
		public WhiteBoardAddStockResponse()
		{
		}
                public int SupplierId { get; set; }	
		public bool IsRequisitionSupplier { get; set; }
	}

	public class WhiteboardStockItemRequest
	{
		[PrimaryKey]
		public int id { get; set; }
		public DateTime whiteboardDate { get; set; }
		/// <summary>
		/// Ignored by SQLite, so details are not stored with the header row and must be saved as
		/// their own rows.
		/// </summary>
		[Ignore]
		public List<WhiteboardStockItemDetailsRequest> whiteboardStockOrderDetails { get; set; } = new List<WhiteboardStockItemDetailsRequest>();
	}

	public class WhiteboardStockItemDetailsRequest
	{
		[PrimaryKey, AutoIncrement]
		public int _id { get; set; }
		public int stockSupplierId { get; set; }
		public double supplierCost { get; set; }
		public double stockQty { get; set; }
		public int whiteboardStockItemRequestId { get; set; }
	}

	public class UpdateStockOrderStatusRequest
	{
		public int stockOrderId { get; set; }
		public string orderStatus { get; set; }

		/// <summary>
		/// Defaults to updating a single order unless the caller clears it.
		/// </summary>
		public bool isForSingleOrder { get; set; } = true;
	}
}
