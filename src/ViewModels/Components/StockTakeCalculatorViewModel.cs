/*
 * Records a stock-take count keyed in either as units or as a measurement, keeping the two in step
 * through StockUnit. SelectCountByUnit picks the mode. OnButtonClicked sends each key to
 * UpdateUnitByCalculator, which extends a running arithmetic expression, evaluates it with
 * MathParser and stores the result in the active count text; OnButtonClicked then derives the
 * other count from it. SubTotal prices the unit count, and StockTakeTotalValue shifts a running
 * total by this line's change from OriginalSubTotal.
 */
using MvvmHelpers;
using System;
using BraneTro.ViewModels;
using Xamarin.Forms;
using BraneTro.Models.Request;
using BraneTro.Repositories;
using System.Net.Http;
using Microsoft.AppCenter.Analytics;
using Mathos.Parser;

namespace BraneTro.ViewModels.Components
{
    public class StockTakeCalculatorViewModel : BaseViewModel
    {
        /// <summary>
        /// These two flags are written only by the constructor and SelectCountByUnit, which always
        /// set them to opposite values.
        /// </summary>
        protected bool _isEnteringCountByUnit;
        protected bool _isEnteringCountByMeasurement;
        protected string _description;
        protected double _orderTotal;
        protected string _packaging;
        /// <summary>
        /// Price, StockUnit and OriginalSubTotal are set by callers. StockUnit converts a unit
        /// count to a measurement count by multiplication.
        /// </summary>
        public double Price { get; set; }
        public double StockUnit { get; set; }
        public double OriginalSubTotal { get; set; }
        protected string _countUnitString;
        protected string _countMeasurementString;
        protected double _stockTakeTotalValue;
        private string _calExpression;
        /// <summary>
        /// The keystroke history being evaluated. It may hold 'ERROR', which the next key clears,
        /// or null right after 'C'.
        /// </summary>
        private string _expression;
        private bool _ExpIsVisible;
        private bool _IsScanning;
        public bool IsScanning
        {
            get
            {
                return this._IsScanning;
            }
            set
            {
                this._IsScanning = value;
                OnPropertyChanged("IsScanning");
            }
        }
        /// <summary>
        /// The text is shown only when it contains an operator or an 'E', so 'ERROR' shows;
        /// otherwise the getter returns a single space. The setter writes both expression fields.
        /// </summary>
        public string CalExpression
        {
            get
            {

                if (this._expression.IndexOfAny("+-*/E".ToCharArray()) != -1)
                {
                    return this._expression;
                }
                return " ";
            }
            set
            {
                this._calExpression = value;
                this._expression = value;
                OnPropertyChanged("CalExpression");
            }
        }
        public bool ExpIsVisible
        {
            get
            {
                return this._ExpIsVisible;
            }
            set
            {
                this._ExpIsVisible = value;
                OnPropertyChanged("ExpIsVisible");
                OnPropertyChanged("ExpIsNotVisible");
            }
        }
        /// <summary>
        /// Always the inverse of ExpIsVisible, whose setter raises both names.
        /// </summary>
        public bool ExpIsNotVisible
        {
            get
            {
                return !this._ExpIsVisible;
            }
        }
        public StockTakeCalculatorViewModel()
        {
            this._isEnteringCountByUnit = true;
            this._isEnteringCountByMeasurement = false;
            this.Price = 0;
            this.OriginalSubTotal = 0;
            this.CountUnitString = "0";
            this.CountMeasurementString = "0";
            this._expression = "";
            this._ExpIsVisible = true;
        }
        /// <summary>
        /// Label and value colours each use one hex code for the inactive mode and another for the
        /// active one, chosen by the two mode flags.
        /// </summary>
        public Color CountUnitLabelColor
        {
            get
            {
                if (!this._isEnteringCountByUnit)
                {
                    return Xamarin.Forms.Color.FromHex("696969");
                }

                return Xamarin.Forms.Color.FromHex("ff9522");
            }
        }
        public Color CountMeasurementLabelColor
        {
            get
            {
                if (!this._isEnteringCountByMeasurement)
                {
                    return Xamarin.Forms.Color.FromHex("696969");
                }

                return Xamarin.Forms.Color.FromHex("ff9522");
            }
        }
        public Color CountUnitColor
        {
            get
            {
                if (!this._isEnteringCountByUnit)
                {
                    return Color.FromHex("696969");
                }

                return Color.FromHex("d3d1d5");
            }
        }
        public Color CountMeasurementColor
        {
            get
            {
                if (!this._isEnteringCountByMeasurement)
                {
                    return Color.FromHex("696969");
                }
                return Color.FromHex("d3d1d5");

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
        /// <summary>
        /// Reading strips one leading zero and saves the result back, so the getter itself can
        /// change _countUnitString.
        /// </summary>
        public string CountUnitString
        {
            get
            {
                if (this._countUnitString.StartsWith("0") && !this._countUnitString.StartsWith("0.") && this._countUnitString.Length > 1)
                {
                    this._countUnitString = this._countUnitString.Substring(1);
                }
                return this._countUnitString;
            }
            set
            {
                ConvertCount(value, ref _countUnitString);
                OnPropertyChanged("CountUnitString");
                OnPropertyChanged("SubTotal");
                OnPropertyChanged("StockTakeTotalValue");
            }
        }

        public string CountMeasurementString
        {
            get
            {
                if (this._countMeasurementString.StartsWith("0") && !this._countMeasurementString.StartsWith("0.") && this._countMeasurementString.Length > 1)
                {
                    this._countMeasurementString = this._countMeasurementString.Substring(1);
                }
                return this._countMeasurementString;
            }
            set
            {
                ConvertCount(value, ref this._countMeasurementString);

                OnPropertyChanged("CountMeasurementString");
                OnPropertyChanged("SubTotal");
            }
        }
        /// <summary>
        /// Validates with the current culture; a trailing '.' is checked with a '0' appended ('3.'
        /// as '3.0'), then stored as typed. Invalid text shows a warning toast, logs the exception
        /// and keeps the old value, though the callers still raise their notifications. Empty text
        /// is stored and reads as 0 in CountUnit.
        /// </summary>
        protected void ConvertCount(string value, ref string property)
        {
            try
            {
                if (value.EndsWith("."))
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        double.Parse(value + "0");
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        double.Parse(value);
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.Toast("Count is invalid", ToastType.Warning);
                Toaster.Log("conversion error: " + ex);
                return;
            }
            property = value;
        }
        /// <summary>
        /// Parsed with the current culture, matching ConvertCount and the ToString calls in
        /// OnButtonClicked.
        /// </summary>
        public double CountUnit
        {
            get
            {
                if (CountUnitString != "")
                {
                    return double.Parse(CountUnitString);
                }
                return 0;
            }
        }

        public double SubTotal
        {
            get
            {
                return CountUnit * Price;
            }
        }

        /// <summary>
        /// Example: stored total 100, OriginalSubTotal 20 and a current SubTotal of 35 give 115.
        /// The setter raises no notification, so a change to it reaches the view only when
        /// something else raises StockTakeTotalValue.
        /// </summary>
        public double StockTakeTotalValue
        {
            get
            {

                return this._stockTakeTotalValue + (this.SubTotal - this.OriginalSubTotal);
            }
            set
            {
                this._stockTakeTotalValue = value;
            }
        }
        /// <summary>
        /// Switches which count the keypad edits and refreshes the four colour bindings; the
        /// expression line is shown only in unit mode. The later CalExpression assignment
        /// overwrites both expression fields with a single space.
        /// </summary>
        public void SelectCountByUnit(bool value)
        {
            this._isEnteringCountByUnit = value;
            this._isEnteringCountByMeasurement = !value;
            if (value)
            {
                this._expression = CountUnitString;

            }
            else
            {
                this._expression = this.CountMeasurementString;
            }
            CalExpression = " ";
            ExpIsVisible = value;
            OnPropertyChanged("CountUnitLabelColor");
            OnPropertyChanged("CountMeasurementLabelColor");
            OnPropertyChanged("CountUnitColor");
            OnPropertyChanged("CountMeasurementColor");

        }

        /// <summary>
        /// After the active count is updated, the other one is derived. With StockUnit 12, a unit
        /// count of 2 gives a measurement of 24, and a measurement of 30 gives 2.5 units. StockUnit
        /// 0 yields Infinity or NaN from the division rather than an exception. Any exception skips
        /// all notifications and is only reported to App Center analytics.
        /// </summary>
        public void OnButtonClicked(object obj, EventArgs e)
        {
            try
            {
                string clickedText = (obj as Button).Text;

                if (this._isEnteringCountByUnit)
                {
                    this.UpdateUnitByCalculator(clickedText, ref this._countUnitString);
                    double v = double.Parse(this._countUnitString) * this.StockUnit;
                    this._countMeasurementString = v.ToString();
                }
                else
                {
                    this.UpdateUnitByCalculator(clickedText, ref this._countMeasurementString);
                    double v = double.Parse(this._countMeasurementString) / this.StockUnit;
                    this._countUnitString = v.ToString();
                }
                OnPropertyChanged("CountUnitString");
                OnPropertyChanged("CountMeasurementString");
                OnPropertyChanged("SubTotal");
                OnPropertyChanged("StockTakeTotalValue");
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Stocktke calc error");

            }
        }

        /// <summary>
        /// Edits one count by reference while building _expression from the last character of each
        /// new count text. Example: count '5' with expression '5'; '+' makes the count '5+' and the
        /// expression '5+', then the operator is stripped from the count. Pressing '3' makes the
        /// count '53' and the expression '5+3', which evaluates to 8 and becomes the count.
        /// </summary>
        protected void UpdateUnitByCalculator(string clickedText, ref string property)
        {
            if (this._expression == "ERROR")
            {
                property = "0";
                this._expression = "";
            }
            if (clickedText != "C")
            {
                if (clickedText != "0")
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
                // The concatenation below treats null as empty, so after 'C' the expression
                // restarts as '0'.
                this._expression = null;
            }
            if (property != "0." && property != ".")
            {
                this._expression = this._expression + property[property.Length - 1].ToString();
                // Two operators in a row keep only the first: '5+*' is cut back to '5+'.
                if (this._expression != null && this._expression.Length > 1)
                {
                    switch (this._expression[this._expression.Length - 1])
                    {
                        case '+':
                        case '-':
                        case '*':
                        case '/':
                            switch (this._expression[this._expression.Length - 2])
                            {
                                case '+':
                                case '-':
                                case '*':
                                case '/':
                                    this._expression = this._expression.Substring(0, this._expression.Length - 1);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }

                switch (property[property.Length - 1])
                {
                    case '+':
                    case '-':
                    case '*':
                    case '/':
                        property = property.Substring(0, property.Length - 1);
                        break;
                    default:
                        try
                        {
                            // Negative results are clamped to 0, so '3-5' stores '0'. A parse
                            // failure stores '0' and sets 'ERROR', which the next call clears.
                            double result = (double)new MathParser().Parse(this._expression);
                            result = result < 0 ? 0 : result;
                            property = result.ToString();
                        }
                        catch (Exception ex)
                        {
                            property = "0";
                            this._expression = "ERROR";
                        }
                        break;
                }


            }
            else
            {
                // A count of '0.' or '.' is normalised to '0.' in both the count and the
                // expression, leaving evaluation for the next digit.
                property = "0.";
                this._expression = "0.";
            }
            CalExpression = this._expression;
        }
    }

}
