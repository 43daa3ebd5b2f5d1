/*
 * Works out a recipe's cost and profit figures per portion from the selling price, total cost,
 * portion count and labour inputs. Only the inputs are stored; every other figure is computed on
 * read, so each input setter raises notifications for the figures that depend on it. Setters that
 * change portion cost also push the new values into DesiredPrice, which the constructor creates
 * and which also holds GlobalLimit.
 */
using System;
using XLabs.Forms.Mvvm;
using BraneTro.Service;

namespace BraneTro.ViewModels
{
	public class RecipeCostingViewModel : ViewModel
    {
		public int RecipeId { get; private set; }

		public RecipeDesiredPriceViewModel DesiredPrice { get; private set; }

		protected double _sellingPrice = 0;
		public double SellingPrice
		{
			get
			{
				return _sellingPrice;
			}
			set
			{
				_sellingPrice = value;
				NotifyPropertyChanged("SellingPrice");

				// GST is the price divided by (Configuration.GST + 1) * 10, rounded to cents. If
				// Configuration.GST were 0.1, a price of 11 gives 11 / 11 = 1.00 GST and 10
				// revenue. This setter notifies on every set, even when the value is unchanged.
				_gst = Math.Round((_sellingPrice / ((Configuration.GST + 1) * 10)), 2);
				NotifyPropertyChanged("GST");

				_revenue = _sellingPrice - _gst;
				NotifyPropertyChanged("Revenue");

				NotifyPropertyChanged("GrossProfit");
				NotifyPropertyChanged("GrossProfitPercentage");
				NotifyPropertyChanged("TotalCostPercentage");

				NotifyPropertyChanged("ProfitWithLabour");
				NotifyPropertyChanged("CostPerPortionIncludeLabourPercentage");
			}
		}

		protected double _gst = 0;
		public double GST
		{
			get
			{
				return _gst;
			}
		}

		protected double _revenue = 0;
		public double Revenue
		{
			get
			{
				return _revenue;
			}
		}

		protected double _labourPerHour = 0;
		public double LabourPerHour
		{
			get
			{
				return _labourPerHour;
			}
			set
			{
				SetProperty(ref _labourPerHour, value, "LabourPerHour");
				NotifyPropertyChanged("LabourCost");
				NotifyPropertyChanged("CostPerPortionIncludeLabour");

				DesiredPrice.PortionCostWithLabour = this.CostPerPortionIncludeLabour;

				NotifyPropertyChanged("ProfitWithLabour");
				NotifyPropertyChanged("CostPerPortionIncludeLabourPercentage");
			}
		}

		protected double _timeTaken = 0;
		public double TimeTaken
		{
			get
			{
				return _timeTaken;
			}
			set
			{
				SetProperty(ref _timeTaken, value, "TimeTaken");
				NotifyPropertyChanged("LabourCost");
				NotifyPropertyChanged("CostPerPortionIncludeLabour");

				DesiredPrice.PortionCostWithLabour = this.CostPerPortionIncludeLabour;

				NotifyPropertyChanged("ProfitWithLabour");
				NotifyPropertyChanged("CostPerPortionIncludeLabourPercentage");
			}
		}

		/// <summary>
		/// Treats TimeTaken as minutes, converts it to hours and multiplies by the hourly rate,
		/// rounded to cents. For example, 30 minutes at 20 per hour gives 10.00.
		/// </summary>
		public double LabourCost
		{
			get
			{
				return Math.Round(((_timeTaken * 1.0) / 60) * _labourPerHour, 2); 
			}
		}
			
		protected double _individualLimit = 0;
		public double IndividualLimit
		{
			get
			{
				return _individualLimit;
			}
			set
			{
				SetProperty(ref _individualLimit, value, "IndividualLimit");

				// Mirrored into DesiredPrice.DesiredCostPercentage5. IndividualLimitWithLabour
				// below is not forwarded anywhere.
				DesiredPrice.DesiredCostPercentage5 = value;
			}
		}

		protected double _individualLimitWithLabour = 0;
		public double IndividualLimitWithLabour
		{
			get
			{
				return _individualLimitWithLabour;
			}
			set
			{
				SetProperty(ref _individualLimitWithLabour, value, "IndividualLimitWithLabour");
			}
		}

		/// <summary>
		/// Has no field of its own; it reads and writes DesiredPrice.DesiredCostPercentage4
		/// directly.
		/// </summary>
		public double GlobalLimit
		{
			get
			{
				return DesiredPrice.DesiredCostPercentage4;
			}
			set
			{
				DesiredPrice.DesiredCostPercentage4 = value;
			}
		}
			
		protected int _noOfPortion = 0;
		public int NoOfPortion
		{
			get
			{
				return _noOfPortion;
			}
			set
			{
				SetProperty(ref _noOfPortion, value, "NoOfPortion");

				NotifyPropertyChanged("CostPerPortion");
				NotifyPropertyChanged("CostPerPortionIncludeLabour");

				DesiredPrice.PortionCost = this.CostPerPortion;
				DesiredPrice.PortionCostWithLabour = this.CostPerPortionIncludeLabour;

				NotifyPropertyChanged("GrossProfit");
				NotifyPropertyChanged("GrossProfitPercentage");
				NotifyPropertyChanged("TotalCostPercentage");

				NotifyPropertyChanged("ProfitWithLabour");
				NotifyPropertyChanged("CostPerPortionIncludeLabourPercentage");
			}
		}

		protected double _totalCost = 0;
		public double TotalCost
		{
			get
			{
				return _totalCost;
			}
			set
			{
				SetProperty(ref _totalCost, value, "TotalCost");
				NotifyPropertyChanged("CostPerPortion");
				NotifyPropertyChanged("CostPerPortionIncludeLabour");

				DesiredPrice.PortionCost = this.CostPerPortion;
				DesiredPrice.PortionCostWithLabour = this.CostPerPortionIncludeLabour;

				NotifyPropertyChanged("GrossProfit");
				NotifyPropertyChanged("GrossProfitPercentage");
				NotifyPropertyChanged("TotalCostPercentage");

				NotifyPropertyChanged("ProfitWithLabour");
				NotifyPropertyChanged("CostPerPortionIncludeLabourPercentage");
			}
		}

		/// <summary>
		/// Divides by the portion count, so with zero portions this is Infinity, or NaN when
		/// TotalCost is also zero. Every figure built on it follows.
		/// </summary>
		public double CostPerPortion
		{
			get
			{
				return Math.Round (_totalCost / _noOfPortion, 2);
			}
		}

		public double GrossProfit
		{
			get
			{
                return Revenue - CostPerPortion;
			}
		}

		/// <summary>
		/// A fraction, not a percent: revenue 10 and portion cost 4 give 0.6, and
		/// TotalCostPercentage gives 0.4. Zero revenue gives Infinity or NaN.
		/// </summary>
		public double GrossProfitPercentage
		{
			get
			{
				return GrossProfit / Revenue;
			}
		}

		public double TotalCostPercentage
		{
			get
			{
				return 1.0 - GrossProfitPercentage;
			}
		}

		/// <summary>
		/// Spreads the labour cost over the portions. A cost of 4 plus labour of 10 over 5 portions
		/// gives 6.00.
		/// </summary>
		public double CostPerPortionIncludeLabour
		{
			get
			{
				return Math.Round(CostPerPortion + (LabourCost / NoOfPortion), 2);
			}
		}

		public double ProfitWithLabour
		{
			get
			{
				return Revenue - CostPerPortionIncludeLabour;
			}
		}

		public double CostPerPortionIncludeLabourPercentage
		{
			get
			{
				return CostPerPortionIncludeLabour / Revenue;
			}
		}

		public RecipeCostingViewModel() :
		base()
		{
			DesiredPrice = new RecipeDesiredPriceViewModel();
		}

		/// <summary>
		/// Each setter pushes figures into DesiredPrice as it runs, including ones computed from
		/// zero portions, so DesiredPrice.Reset comes last.
		/// </summary>
		public void Reset()
		{
			SellingPrice = 0;
            TimeTaken = 0;
            LabourPerHour = 0;
            IndividualLimit = 0;
			IndividualLimitWithLabour = 0;
            NoOfPortion = 0;
            TotalCost = 0;
            DesiredPrice.Reset();
		}
    }
}
