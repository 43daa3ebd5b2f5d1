/*
 * Computes recipe pricing at five target cost ratios side by side, from one portion cost and one
 * portion cost that includes labour. Every derived figure is a getter-only value worked out on
 * read from the stored ratios and costs, so setters only have to raise change notices for the
 * names that depend on them. Those names are built by appending a slot digit 1 to 5 to the base
 * names in the arrays, so the arrays must match the getter names exactly. Reset seeds the five
 * ratios.
 */
using System.Linq;

using XLabs.Forms.Mvvm;
using BraneTro.Service;

namespace BraneTro.ViewModels
{
    public class RecipeDesiredPriceViewModel : ViewModel
    {
        /// <summary>
        /// Base names of the figures that depend on the portion cost and a slot's ratio; a digit 1
        /// to 5 is appended when notices are raised.
        /// </summary>
        protected readonly string[] _priceProperties =
        {
            "Revenue",
            "SellingPrice",
            "GrossProfit",
            "GrossProfitPercentage"
        };

        /// <summary>
        /// Base names of the figures that also depend on the labour-inclusive cost.
        /// </summary>
        protected readonly string[] _labourProperties =
        {
            "FoodCostWithLabour",
            "ContributionMarginWithLabour"
        };

        /// <summary>
        /// The constructor fills this with the price names followed by the labour names, so changes
        /// to a ratio or to the portion cost refresh all six figure families.
        /// </summary>
        protected string[] _properties = new string[0];

        protected double _desiredCost1;
        protected double _desiredCost2;
        protected double _desiredCost3;
        protected double _desiredCost4;
        protected double _desiredCost5;
        protected double _portionCost;
        protected double _portionCostWithLabour;

        // Price breakdown

        public double PortionCost
        {
            get { return _portionCost; }
            set
            {
                _portionCost = value;

                // A new portion cost changes every figure in every slot, so six base names times
                // five slots gives thirty notices.
                foreach (var property in _properties)
                {
                    for (var i = 1; i <= 5; i++)
                    {
                        NotifyPropertyChanged(property + i);
                    }
                }
            }
        }

        //  Food Cost with Labour
        public double PortionCostWithLabour
        {
            get { return _portionCostWithLabour; }
            set
            {
                _portionCostWithLabour = value;

                // The labour cost only feeds the two labour families, so ten notices cover it;
                // revenue, selling price and profit do not read it.
                foreach (var property in _labourProperties)
                {
                    for (var i = 1; i <= 5; i++)
                    {
                        NotifyPropertyChanged(property + i);
                    }
                }
            }
        }

        // Desired Cost Percentages

        public double DesiredCost1
        {
            get { return _desiredCost1; }
            set
            {
                // SetProperty raises the notice under the percentage name, which is the bound form
                // of this ratio. After that, only slot 1's figures are refreshed, because the
                // other slots read their own ratios; slots 2 to 5 below repeat this pattern.
                this.SetProperty(ref _desiredCost1, value, "DesiredCostPercentage1");

                foreach (var property in _properties)
                {
                    NotifyPropertyChanged(property + "1");
                }
            }
        }

        public double DesiredCost2
        {
            get { return _desiredCost2; }
            set
            {
                this.SetProperty(ref _desiredCost2, value, "DesiredCostPercentage2");

                foreach (var property in _properties)
                {
                    NotifyPropertyChanged(property + "2");
                }
            }
        }

        public double DesiredCost3
        {
            get { return _desiredCost3; }
            set
            {
                this.SetProperty(ref _desiredCost3, value, "DesiredCostPercentage3");

                foreach (var property in _properties)
                {
                    NotifyPropertyChanged(property + "3");
                }
            }
        }

        public double DesiredCost4
        {
            get { return _desiredCost4; }
            set
            {
                this.SetProperty(ref _desiredCost4, value, "DesiredCostPercentage4");

                foreach (var property in _properties)
                {
                    NotifyPropertyChanged(property + "4");
                }
            }
        }

        public double DesiredCost5
        {
            get { return _desiredCost5; }
            set
            {
                this.SetProperty(ref _desiredCost5, value, "DesiredCostPercentage5");

                foreach (var property in _properties)
                {
                    NotifyPropertyChanged(property + "5");
                }
            }
        }

        // Desired Cost ratios

        public double DesiredCostPercentage1
        {
            // The ratio is stored as a fraction and shown as a percent: entering 30 stores 0.30,
            // and reading gives about 30 back. The setter goes through DesiredCost1, so the same
            // notices fire.
            get { return _desiredCost1 * 100; }
            set { DesiredCost1 = value / 100; }
        }

        public double DesiredCostPercentage2
        {
            get { return _desiredCost2 * 100; }
            set { DesiredCost2 = value / 100; }
        }

        public double DesiredCostPercentage3
        {
            get { return _desiredCost3 * 100; }
            set { DesiredCost3 = value / 100; }
        }

        public double DesiredCostPercentage4
        {
            get { return _desiredCost4 * 100; }
            set { DesiredCost4 = value / 100; }
        }

        public double DesiredCostPercentage5
        {
            get { return _desiredCost5 * 100; }
            set { DesiredCost5 = value / 100; }
        }

        // Revenue

        public double Revenue1
        {
            // Revenue at which the portion cost is the chosen share of it: a cost of 3.00 at a
            // ratio of 0.30 gives 10.00. A ratio of 0, as Reset leaves slots 4 and 5, divides by
            // zero, which gives positive infinity for a positive cost and NaN for a zero cost.
            get { return PortionCost / DesiredCost1; }
        }

        public double Revenue2
        {
            get { return PortionCost / DesiredCost2; }
        }

        public double Revenue3
        {
            get { return PortionCost / DesiredCost3; }
        }

        public double Revenue4
        {
            get { return PortionCost / DesiredCost4; }
        }

        public double Revenue5
        {
            get { return PortionCost / DesiredCost5; }
        }

        //  Selling Price

        public double SellingPrice1
        {
            // Configuration.GST is treated as a fraction added on top of revenue: revenue 10.00
            // with GST 0.10 gives 11.00.
            get { return Revenue1 * (Configuration.GST + 1); }
        }

        public double SellingPrice2
        {
            get { return Revenue2 * (Configuration.GST + 1); }
        }

        public double SellingPrice3
        {
            get { return Revenue3 * (Configuration.GST + 1); }
        }

        public double SellingPrice4
        {
            get { return Revenue4 * (Configuration.GST + 1); }
        }

        public double SellingPrice5
        {
            get { return Revenue5 * (Configuration.GST + 1); }
        }

        // Gross Profit

        public double GrossProfit1
        {
            // Revenue minus portion cost: 10.00 - 3.00 = 7.00.
            get { return Revenue1 - PortionCost; }
        }

        public double GrossProfit2
        {
            get { return Revenue2 - PortionCost; }
        }

        public double GrossProfit3
        {
            get { return Revenue3 - PortionCost; }
        }

        public double GrossProfit4
        {
            get { return Revenue4 - PortionCost; }
        }

        public double GrossProfit5
        {
            get { return Revenue5 - PortionCost; }
        }

        // Gross Profit Percents

        public double GrossProfitPercentage1
        {
            // Returned as a fraction, not times 100: 7.00 / 10.00 = 0.70. When revenue is finite
            // and nonzero this equals 1 minus the slot's ratio.
            get { return GrossProfit1 / Revenue1; }
        }

        public double GrossProfitPercentage2
        {
            get { return GrossProfit2 / Revenue2; }
        }

        public double GrossProfitPercentage3
        {
            get { return GrossProfit3 / Revenue3; }
        }

        public double GrossProfitPercentage4
        {
            get { return GrossProfit4 / Revenue4; }
        }

        public double GrossProfitPercentage5
        {
            get { return GrossProfit5 / Revenue5; }
        }

        // Food Cost With Labour

        public double FoodCostWithLabour1
        {
            // Labour-inclusive cost as a share of the revenue set by this slot's ratio: a labour
            // cost of 4.00 over revenue of 10.00 gives 0.40.
            get { return PortionCostWithLabour / Revenue1; }
        }

        public double FoodCostWithLabour2
        {
            get { return PortionCostWithLabour / Revenue2; }
        }

        public double FoodCostWithLabour3
        {
            get { return PortionCostWithLabour / Revenue3; }
        }

        public double FoodCostWithLabour4
        {
            get { return PortionCostWithLabour / Revenue4; }
        }

        public double FoodCostWithLabour5
        {
            get { return PortionCostWithLabour / Revenue5; }
        }

        // Contribution Margin With Labour

        public double ContributionMarginWithLabour1
        {
            // Revenue left after the labour-inclusive cost: 10.00 - 4.00 = 6.00.
            get { return Revenue1 - PortionCostWithLabour; }
        }

        public double ContributionMarginWithLabour2
        {
            get { return Revenue2 - PortionCostWithLabour; }
        }

        public double ContributionMarginWithLabour3
        {
            get { return Revenue3 - PortionCostWithLabour; }
        }

        public double ContributionMarginWithLabour4
        {
            get { return Revenue4 - PortionCostWithLabour; }
        }

        public double ContributionMarginWithLabour5
        {
            get { return Revenue5 - PortionCostWithLabour; }
        }

        // Methods

        public RecipeDesiredPriceViewModel()
        {
            // Field initialisers run before the constructor body, so both arrays are already
            // filled when they are joined here.
            _properties = _priceProperties.Concat(_labourProperties).ToArray();
        }

        public void Reset()
        {
            // Seeds slots 1 to 3 at 30, 27 and 25 percent and leaves slots 4 and 5 at zero. Each
            // assignment raises its own slot's notices.
            DesiredCost1 = 0.30;
            DesiredCost2 = 0.27;
            DesiredCost3 = 0.25;
            DesiredCost4 = 0.00;
            DesiredCost5 = 0.00;
        }
    }
}
