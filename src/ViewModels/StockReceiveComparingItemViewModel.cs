/*
 * Holds one line of a stock-receive comparison between what was invoiced and what was ordered, and
 * turns the stored differences into display text and colours. The difference figures are set from
 * outside; this class only formats them. Message and the two visibility flags decide whether a row
 * shows its price difference or a note about a missing line or a wrong quantity. GetActionName
 * gives the label for the chosen follow-up action.
 */
using System;
using XLabs.Forms.Mvvm;
using BraneTro.Service;
using BraneTro.Repositories;
using BraneTro.Models.Response;
using BraneTro.Views;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
	public class StockReceiveComparingItemViewModel : ViewModel
	{
		public double InvoiceQty { get; set; }
		public double InvoicePrice { get; set; }

		public double OrderQty { get; set; }
		public double OrderPrice { get; set; }

		public double DiffernceInPrice { get; set; }
		public double DiffernceInPercentage { get; set; }

		public bool IsExistInOrder { get; set; }
		public bool IsLockedInPricing { get; set; }

		public string StockDesc { get; set; }

		public int StockSupplierId { get; set; }
		public string StockUnitOfMeasurementName { get; set; }

		public double SupplierSellingUnit { get; set; }
		public string SupplierUnitMeasurement { get; set; }
		public double SupplierCost { get; set; }

		/// <summary>
		/// Puts the sign first, then the absolute value in F format. For example, -3.5 gives -$3.50
		/// and 2 gives +$2.00, while zero gets no sign.
		/// </summary>
		public string FormattedDiffernceInPrice
		{
			get
			{
				var formatted = string.Format("${0:F}", Math.Abs(DiffernceInPrice));
				if (DiffernceInPrice > 0)
					formatted = "+" + formatted;
				if (DiffernceInPrice < 0)
					formatted = "-" + formatted;
				return formatted;
			}
		}

		public string FormattedDiffernceInPercentage
		{
			get
			{
				var formatted = string.Format("{0:F}%", Math.Abs(DiffernceInPercentage));
				if (DiffernceInPercentage > 0)
					formatted = "+" + formatted;
				if (DiffernceInPercentage < 0)
					formatted = "-" + formatted;
				return formatted;
			}
		}

		/// <summary>
		/// Red for a price increase, green for a decrease and light grey when unchanged.
		/// DifferenceTextColor pairs white text with the first two and black with grey.
		/// </summary>
		public Color DifferenceColor
		{
			get
			{
				if (DiffernceInPrice > 0)
					return Color.Red;
				if (DiffernceInPrice < 0)
					return Color.Green;
				return Color.FromHex("f1f1f1");
			}
		}

		public Color DifferenceTextColor
		{
			get
			{
				if (DiffernceInPrice != 0)
					return Color.White;
				return Color.Black;
			}
		}

		protected enum MessageEnum
		{
			IncorrectQuantity = 0,
			NotInOrder = 1,
		}

		/// <summary>
		/// Values not listed fall through to an empty string.
		/// </summary>
		protected string GetMessage(MessageEnum input)
		{
			switch (input)
			{
				case MessageEnum.IncorrectQuantity:
					return "Incorrect quantity";

				case MessageEnum.NotInOrder:
					return "Not in order";
					
			}
			return "";
		}

		/// <summary>
		/// Only a row with no price difference gets a note, and a line missing from the order
		/// outranks a quantity mismatch.
		/// </summary>
		public string Message
		{
			get
			{
				if (DiffernceInPrice == 0)
				{
					if (!IsExistInOrder)
						return GetMessage(MessageEnum.NotInOrder);
					if (OrderQty != InvoiceQty)
						return GetMessage(MessageEnum.IncorrectQuantity);
					return "";
				}
				return "";
			}
		}

		public bool IsMessageVisible
		{
			get
			{
				return !IsDifferenceVisible;
			}
		}
			
		/// <summary>
		/// True when Message is empty. IsMessageVisible is its inverse, so a row shows either its
		/// difference or its note, never both.
		/// </summary>
		public bool IsDifferenceVisible
		{
			get
			{
				return string.IsNullOrEmpty(Message);
			}
		}

		public StockReceiveItemRequiredAction Action  { get; set; }

		public StockReceiveComparingItemViewModel() :
		base()
		{
			Action = StockReceiveItemRequiredAction.APPROVE_CHANGES;
		}

		/// <summary>
		/// Values outside the listed cases return an empty string. If the switch throws, the
		/// failure is reported and an empty string is returned, with both stack traces sent when
		/// even Action.ToString fails.
		/// </summary>
		public string GetActionName()
		{
			try
			{
				switch (Action)
				{
					case StockReceiveItemRequiredAction.APPROVE_CHANGES:
						return "Approve changes";
					case StockReceiveItemRequiredAction.DAMAGED_PRODUCT:
						return "Damaged product";
					case StockReceiveItemRequiredAction.INCORRECT_PRODUCT:
						return "Incorrect product";
					case StockReceiveItemRequiredAction.INCORRECT_QUANTITY:
						return "Incorrect quantity";
					case StockReceiveItemRequiredAction.LOCKED_IN_PRICE_OVERCHARGED:
						return "Locked in price - Overcharged";
					case StockReceiveItemRequiredAction.SUBSTITUTED_PRODUCT:
						return "Substituted product";
					case StockReceiveItemRequiredAction.NEW_STOCK_ITEM_NEEDS_APPROVAL:
						return "New item needs approval";
					case StockReceiveItemRequiredAction.PARK_COMING_IN_LATER:
						return "Park - Comming in later";
					case StockReceiveItemRequiredAction.SUBSTITUTE_ONE_OFF:
						return "Substitute one off";
					case StockReceiveItemRequiredAction.PENDING_DELIVERY:
						return "Pending delivery";
					default:
						return "";
				}
			}
			catch (Exception e)
			{
				try
				{
					var action = Action.ToString();
					SendEmailRepository.SendError(897456123, "Action failed" + action + "\n" + e, "GetActionName");
					return "";
				}
				catch (Exception ee)
				{
					SendEmailRepository.SendError(897456123, "Action failed and action can't be stringed\n" + e.StackTrace + "\n \n " + ee.StackTrace, "GetActionName");
					return "";
				}

			}
		}
	}
}
