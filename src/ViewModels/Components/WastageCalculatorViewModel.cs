/*
 * Records a wastage entry as a quantity and a Qbm linked through stockUnit, plus a cost per unit,
 * with Cost being quantity times cost per unit. Setting QuantityString or QbmString validates the
 * text and rewrites the other field from it, so the two keep the stockUnit ratio. Keypad presses
 * edit a copy of whichever of the two CurrentInput selects and then pass it through that setter.
 * RefreshView re-raises notifications after values such as stockUnit are assigned without any.
 */
namespace BraneTro.ViewModels.Components
{
    #region using

    using MvvmHelpers;

    using System;
    using System.Globalization;
    using Xamarin.Forms;

    #endregion using

    public class WastageCalculatorViewModel : BaseViewModel
    {
        #region Public Properties

        public Color CostPerUnitColor
        {
            get
            {
                // Highlighted when CurrentInput is CostPerUnit; CurrentInput's setter raises
                // change notifications only for the quantity and Qbm colours.
                return CurrentInput == WastageCalculatorInput.CostPerUnit ? Color.FromHex("ff9522") : Color.White;
            }
        }

        public Color QuantityColor
        {
            get
            {
                return CurrentInput == WastageCalculatorInput.Quantity ? Color.FromHex("ff9522") : Color.White;
            }
        }

        public Color QbmColor
        {
            get
            {
                return CurrentInput == WastageCalculatorInput.Qbm ? Color.FromHex("ff9522") : Color.White;
            }
        }

        public double OriginalCost { get; set; }

        public DateTime RecordDate
        {
            get { return _recordDate; }
            set
            {
                _recordDate = value;
                OnPropertyChanged("RecordDate");
            }
        }

        /// <summary>
        /// With Description "Flour", stockUnit 5 and unitOfMeasurementName "kg", this reads "Flour
        /// (5 kg)".
        /// </summary>
        public string Title
        {
            get { return $"{Description} ({Packaging})"; }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
                OnPropertyChanged("Cost");
                OnPropertyChanged("Title");
            }
        }

        public string Packaging
        {
            // Computed from stockUnit and unitOfMeasurementName, whose setters raise nothing, so a
            // change shows only after RefreshView.
            get { return $"{stockUnit} {unitOfMeasurementName}"; }
        }

        public WastageCalculatorInput CurrentInput
        {
            get { return _currentInput; }
            set
            {
                _currentInput = value;
                OnPropertyChanged("QuantityColor");
                OnPropertyChanged("QbmColor");
            }
        }

        /// <summary>
        /// Re-raises change notifications for the displayed values, for use after they are assigned
        /// without notification, such as stockUnit or the record date field.
        /// </summary>
        internal void RefreshView()
        {
            OnPropertyChanged("RecordDate");
            OnPropertyChanged($"QbmString");
            OnPropertyChanged("QuantityString");
            OnPropertyChanged("Packaging");
            OnPropertyChanged("Title");
            OnPropertyChanged("Description");
            OnPropertyChanged("Cost");
        }

        public string QuantityString
        {
            get
            {
                return StringWihoutLeadingZero(ref _quantityString);
            }
            set
            {
                // If validation rejects the text, _quantityString keeps its previous value and Qbm
                // is recomputed from that.
                ConvertToDouble(value, ref _quantityString);

                double quantity;
                // An empty field fails to parse and counts as 0.
                double.TryParse(_quantityString, NumberStyles.Float, CultureInfo.InvariantCulture, out quantity);

                // Quantity 3 with stockUnit 2.5 gives a Qbm of 7.5; the invariant culture keeps
                // the decimal point that the getters parse.
                double qbm = quantity * stockUnit;
                _qbmString = qbm.ToString(CultureInfo.InvariantCulture);

                OnPropertyChanged("QbmString");
                OnPropertyChanged("QuantityString");
                OnPropertyChanged("Cost");
            }
        }

        public string QbmString
        {
            get
            {
                return StringWihoutLeadingZero(ref _qbmString);
            }
            set
            {
                ConvertToDouble(value, ref _qbmString);

                double qbm;
                double.TryParse(_qbmString, NumberStyles.Float, CultureInfo.InvariantCulture, out qbm);

                // The reverse conversion: a Qbm of 7.5 over stockUnit 2.5 gives quantity 3.
                var quantity = qbm / stockUnit;

                // A stockUnit of 0 with a non-zero Qbm yields infinity, which is shown as "0";
                // this text is written without going through ConvertToDouble.
                _quantityString = Double.IsInfinity(quantity) ? "0" : quantity.ToString(CultureInfo.InvariantCulture);
                OnPropertyChanged("QbmString");
                OnPropertyChanged("QuantityString");
                OnPropertyChanged("Cost");
            }
        }

        public double Quantity
        {
            get
            {
                if (QuantityString != "")
                {
                    return double.Parse(QuantityString, CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }

        public double Qbm
        {
            get
            {
                if (QbmString != "")
                {
                    return double.Parse(QbmString, CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }

        public string CostPerUnitString
        {
            get
            {
                return StringWihoutLeadingZero(ref _costPerUnitString);
            }
            set
            {
                ConvertToDouble(value, ref _costPerUnitString);
                OnPropertyChanged("CostPerUnitString");
                OnPropertyChanged("Cost");
            }
        }

        public double CostPerUnit
        {
            get
            {
                if (CostPerUnitString != "")
                {
                    return double.Parse(CostPerUnitString, CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }

        public double Cost
        {
            // Only quantity is priced, so 3 × 4 = 12; Qbm affects Cost only through the quantity
            // it sets.
            get { return Quantity * CostPerUnit; }
        }

        #endregion Public Properties

        #region Private Variables

        protected string _description = "";
        protected DateTime _recordDate;
        protected WastageCalculatorInput _currentInput;

        /// <summary>
        /// Quantity and Qbm start at "0"; each setter rewrites the other's field so they stay in
        /// the stockUnit ratio.
        /// </summary>
        protected string _quantityString = "0";
        protected string _qbmString = "0";
        protected string _costPerUnitString = "0";
        public string unitOfMeasurementName { get; internal set; }
        /// <summary>
        /// Ratio from quantity to Qbm; it and unitOfMeasurementName both feed Packaging.
        /// </summary>
        public double stockUnit { get; internal set; }

        #endregion Private Variables

        #region Constructors

        public WastageCalculatorViewModel()
            : base()
        {
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The key is applied to a copy and then assigned through the property, so validation runs
        /// and the paired field is recalculated; CostPerUnit has no branch here.
        /// </summary>
        public void OnButtonClicked(object obj, System.EventArgs e)
        {
            string clickedText = (obj as Button).Text;

            if (CurrentInput == WastageCalculatorInput.Quantity)
            {
                var quantityString = _quantityString;
                UpdateStringByCalculator(clickedText, ref quantityString);
                QuantityString = quantityString;
            }
            else if (CurrentInput == WastageCalculatorInput.Qbm)
            {
                var qbmString = _qbmString;
                UpdateStringByCalculator(clickedText, ref qbmString);
                QbmString = qbmString;
            }
            OnPropertyChanged("QuantityString");
            OnPropertyChanged("QbmString");
            OnPropertyChanged("Cost");
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Keeps the stock calculator's key rules without its repeated-point check: "1.5" plus "."
        /// fails to parse and appends to "1.5.", which the setter's validation then rejects,
        /// keeping "1.5".
        /// </summary>
        protected void UpdateStringByCalculator(string clickedText, ref string property)
        {
            if (clickedText != "C")
            {
                double newValue;
                double.TryParse(property + clickedText, NumberStyles.Float, CultureInfo.InvariantCulture, out newValue);

                if (newValue == 0 && !property.Contains("."))
                {
                    property = clickedText == "." ? "0." : clickedText;
                }
                else
                {
                    property += clickedText;
                }
            }
            else
            {
                property = "0";
            }
        }

        /// <summary>
        /// Stores value only if it parses with the invariant culture or is empty; a failure shows a
        /// warning, logs the exception and keeps the old text.
        /// </summary>
        protected void ConvertToDouble(string value, ref string property)
        {
            try
            {
                if (value.EndsWith("."))
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        double.Parse(value, CultureInfo.InvariantCulture);
                    }
                }
                else if (!string.IsNullOrEmpty(value))
                {
                    double.Parse(value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                Toaster.Toast("Value is invalid", ToastType.Warning);
                Toaster.Log($"Conversion exception{e}");
                return;
            }
            property = value;
        }

        /// <summary>
        /// Drops one leading zero per read and writes the result back through ref, so "05" becomes
        /// "5", while "0" and text starting "0." stay as they are.
        /// </summary>
        protected string StringWihoutLeadingZero(ref string input)
        {
            if (input.StartsWith("0") && !input.StartsWith("0.") && input.Length > 1)
            {
                input = input.Substring(1);
            }
            return input;
        }

        #endregion Private Methods
    }
}
