/*
 * Edits four numbers for a received stock line (quantity, price, tax and discount) with one shared
 * keypad. CurrentInput picks which text field OnButtonClicked edits and drives the four colour
 * properties. Each field is kept as text, loses one leading zero on read, and is parsed with the
 * invariant culture by its number getter; SubTotal combines the four. Text set through the public
 * string setters is checked by ConvertToDouble, while keypad edits go through
 * UpdateStringByCalculator instead.
 */
using MvvmHelpers;
using System;
using System.Globalization;
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.ViewModels.Components
{
    public class StockReceiveCalculatorViewModel : BaseViewModel
    {
        protected string _description;
        protected string _packaging;
        protected StockReceiveCalculatorInput _currentInput;
        /// <summary>
        /// The four text fields start at '0'. An empty string is also accepted and reads as 0.
        /// </summary>
        protected string _quantityString = "0";
        protected string _priceString = "0";
        protected string _taxString = "0";
        protected string _discountString = "0";
        public StockReceiveCalculatorViewModel() { }

        /// <summary>
        /// Each colour property is white unless its field is the one CurrentInput selects, which
        /// gets the fixed hex accent colour.
        /// </summary>
        public Color QuantityColor
        {
            get
            {
                if (this.CurrentInput != StockReceiveCalculatorInput.Quantity)
                {
                    return Xamarin.Forms.Color.White;
                }

                return Xamarin.Forms.Color.FromHex("ff9522");
            }
        }
        public Color PriceColor
        {
            get
            {
                if (this.CurrentInput != StockReceiveCalculatorInput.Price)
                {
                    return Xamarin.Forms.Color.White;
                }

                return Xamarin.Forms.Color.FromHex("ff9522");
            }
        }
        public Color TaxColor
        {
            get
            {
                if (this.CurrentInput != StockReceiveCalculatorInput.Tax)
                {
                    return Xamarin.Forms.Color.White;
                }

                return Xamarin.Forms.Color.FromHex("ff9522");


            }
        }
        public Color DiscountColor
        {
            get
            {
                if (this.CurrentInput != StockReceiveCalculatorInput.Discount)
                {
                    return Xamarin.Forms.Color.White;
                }

                return Xamarin.Forms.Color.FromHex("ff9522");


            }
        }
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
                OnPropertyChanged("Description");
            }
        }
        public string Packaging
        {
            get
            {
                return this._packaging;
            }
            set
            {
                this._packaging = value;
                OnPropertyChanged("Packaging");
            }
        }
        public StockReceiveCalculatorInput CurrentInput
        {
            get
            {
                return this._currentInput;
            }
            // Only the colour properties are raised; no notification is raised for CurrentInput
            // itself.
            set
            {
                this._currentInput = value;
                OnPropertyChanged("QuantityColor");
                OnPropertyChanged("PriceColor");
                OnPropertyChanged("TaxColor");
                OnPropertyChanged("DiscountColor");
            }
        }
        /// <summary>
        /// The getter goes through StringWihoutLeadingZero, so even reading this property can
        /// rewrite _priceString; Price parses the normalised text.
        /// </summary>
        public string PriceString
        {
            get
            {
                return this.StringWihoutLeadingZero(ref _priceString);
            }
            // Invalid text is rejected by ConvertToDouble and the old value is kept. Both
            // notifications still fire, so the view re-reads and shows the previous text.
            set
            {
                this.ConvertToDouble(value, ref _priceString);
                OnPropertyChanged("PriceString");
                OnPropertyChanged("SubTotal");
            }
        }
        public double Price
        {
            get
            {
                // An empty string counts as 0; any other unparsable text throws. The keypad's
                // point is the decimal separator whatever the device's culture.
                if (this.PriceString != "")
                {
                    return double.Parse(this.PriceString, CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }

        public string QuantityString
        {
            get
            {
                return StringWihoutLeadingZero(ref _quantityString);
            }
            set
            {
                this.ConvertToDouble(value, ref _quantityString);
                OnPropertyChanged("QuantityString");
                OnPropertyChanged("SubTotal");
            }
        }
        public double Quantity
        {
            get
            {
                if (this.QuantityString != "")
                {
                    return double.Parse(this.QuantityString, CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }
        public string TaxString
        {
            get
            {
                return StringWihoutLeadingZero(ref _taxString);
            }
            set
            {

                this.ConvertToDouble(value, ref _taxString);
                OnPropertyChanged("TaxString");
                OnPropertyChanged("SubTotal");
            }
        }
        public double Tax
        {
            get
            {
                if (this.TaxString != "")
                {
                    return double.Parse(this.TaxString, CultureInfo.InvariantCulture);

                }
                return 0;
            }
        }
        public string DiscountString
        {
            get
            {
                return StringWihoutLeadingZero(ref _discountString);
            }
            set
            {

                this.ConvertToDouble(value, ref _discountString);
                OnPropertyChanged("DiscountString");
                OnPropertyChanged("SubTotal");
            }
        }
        public double Discount
        {
            get
            {
                if (this.DiscountString != "")
                {
                    return double.Parse(this.DiscountString, CultureInfo.InvariantCulture);

                }
                return 0;

            }
        }
        /// <summary>
        /// Discount is a percentage of quantity times price: 10 leaves 90%, 100 leaves 0, and
        /// values above 100 give a negative amount.
        /// </summary>
        protected double SubTotalAfterDiscount
        {
            get
            {
                return (this.Quantity * this.Price) * (1 - (this.Discount / 100));
            }
        }
        /// <summary>
        /// Tax is added as an amount after the discount. The sum is then rounded to 2 places with
        /// Math.Round's default to-even midpoint rule. Example: quantity 4, price 2.5, discount 10
        /// and tax 1.2 give 10 × 0.9 + 1.2 = 10.2.
        /// </summary>
        public double SubTotal
        {
            get
            {
                return Math.Round((this.SubTotalAfterDiscount + this.Tax), 2);
            }
        }
        /// <summary>
        /// Routes the pressed button's text to the text field CurrentInput names and raises that
        /// field. An unmatched input edits nothing, but SubTotal is still raised.
        /// </summary>
        public void OnButtonClicked(object obj, EventArgs e)
        {
            string clickedText = (obj as Button).Text;

            switch (this.CurrentInput)
            {
                case StockReceiveCalculatorInput.Quantity:
                    this.UpdateStringByCalculator(clickedText, ref this._quantityString);
                    OnPropertyChanged("QuantityString");
                    break;
                case StockReceiveCalculatorInput.Price:

                    this.UpdateStringByCalculator(clickedText, ref this._priceString);
                    OnPropertyChanged("PriceString");
                    break;
                case StockReceiveCalculatorInput.Discount:

                    this.UpdateStringByCalculator(clickedText, ref this._discountString);
                    OnPropertyChanged("DiscountString");
                    break;
                case StockReceiveCalculatorInput.Tax:

                    this.UpdateStringByCalculator(clickedText, ref this._taxString);
                    OnPropertyChanged("TaxString");
                    break;
                default:
                    break;
            }
            OnPropertyChanged("SubTotal");
        }
        /// <summary>
        /// Edits one text field by reference. The combined text is parsed first, and a failed
        /// TryParse leaves 0. A nonzero result, or a field starting with '0', appends the key;
        /// otherwise the key replaces the field, with '.' becoming '0.'. Example: '0' then '5'
        /// gives '05', read back as '5'; an empty field then '.' gives '0.'. 'C' resets the field
        /// to '0'.
        /// </summary>
        protected void UpdateStringByCalculator(string clickedText, ref string property)
        {
            // A second decimal point is ignored.
            if (clickedText == "." && property.Contains("."))
                return;
            if (clickedText != "C")
            {

                double tempNumb;
                double.TryParse(property + clickedText, NumberStyles.Float, CultureInfo.InvariantCulture, out tempNumb);
                if (tempNumb != 0 || property.StartsWith("0"))
                {
                    property = property + clickedText;
                }
                else
                {
                    property = clickedText == "." ? "0." : clickedText;
                }

            }
            else
            {
                property = "0";
            }
        }
        /// <summary>
        /// Stores value into the field only when it parses; on failure it shows a warning toast and
        /// keeps the old text. Empty text skips parsing and is stored. A null value fails on
        /// EndsWith and is treated as invalid.
        /// </summary>
        protected void ConvertToDouble(string value, ref string property)
        {
            try
            {
                // A trailing "." is allowed while typing: "3." parses as 3 and is then stored as
                // typed; a lone "." does not parse, as in the number getters.
                if (value.EndsWith("."))
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        double.Parse(value, CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        double.Parse(value, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {

                Toaster.Toast("Count is invalid", ToastType.Warning);
                return;
            }

            property = value;
        }
        /// <summary>
        /// Removes one leading '0' from texts longer than one character that do not start with
        /// '0.'. The result is written back into the field, so the stored text is normalised on
        /// read. Example: '05' becomes '5'; '007' becomes '07', then '7' on the next read; '0' and
        /// '0.5' are kept.
        /// </summary>
        protected string StringWihoutLeadingZero(ref string input)
        {
            if (input.StartsWith("0") && !input.StartsWith("0.") && input.Length > 1)
            {
                input = input.Substring(1);
            }
            return input;
        }
    }
}
