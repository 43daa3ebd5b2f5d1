/*
 * Computes the cost of an ingredient portion from amounts typed on an on-screen keypad or set
 * through bindings. Each amount is kept as text: keypad presses go through
 * UpdateStringByCalculator into whichever field CurrentInput selects, setters validate through
 * ConvertToDouble, and the numeric getters parse the text with the invariant culture. Choosing a
 * Measurement blocks while MeasurementManager supplies a multiplicator toward StockMeasurementId.
 * IngredientCost combines portion, original size, cost per unit, that multiplicator and a wastage
 * factor, and CurrentInput also picks which field is highlighted.
 */
namespace BraneTro.ViewModels.Components
{
    #region using

    using MvvmHelpers;

    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Threading.Tasks;
    using BraneTro.Models.Response;
    using BraneTro.Service;
    using Xamarin.Forms;

    #endregion using

    public class StockIngredientCalculatorViewModel : BaseViewModel
    {
        #region Public Properties

        /// <summary>
        /// Divisor for PortionUnit in IngredientCost; the default 1 leaves the portion unscaled,
        /// 250 over 1000 prices a quarter, and 0 makes the cost infinite or NaN.
        /// </summary>
        public double OriginalPortionSize { get; set; } = 1;

        public double MeasurementMultiplicator { get; set; } = 1;

        /// <summary>
        /// Used as the target of GetMultiplicator only when Measurement is set, so changing it
        /// afterwards leaves MeasurementMultiplicator unchanged until Measurement is set again.
        /// </summary>
        public int StockMeasurementId { get; set; } = 1;

        #endregion Public Properties

        #region Private Variables

        protected string _description;
        protected string _packaging;
        protected bool _isEditingIngredient;
        /// <summary>
        /// The three keypad fields start as "0" and are kept as text so that partial entries such
        /// as "2." survive between key presses.
        /// </summary>
        protected string _portionUnitString = "0";
        protected string _costPerUnitstring = "0";
        protected string _wastageString = "0";
        protected MeasurementResponse _measurement;
        protected StockIngredientCalculatorInput _currentInput;

        #endregion Private Variables

        #region Constructors

        /// <summary>
        /// PortionUnit is the field the keypad edits until the view changes CurrentInput.
        /// </summary>
        public StockIngredientCalculatorViewModel()
            : base()
        {
            CurrentInput = StockIngredientCalculatorInput.PortionUnit;
            MeasurementCollection = new ObservableCollection<MeasurementResponse>();
        }

        #endregion Constructors

        #region Public Properties

        public bool IsEditingIngredient
        {
            get { return _isEditingIngredient; }
            set
            {
                _isEditingIngredient = value;
                OnPropertyChanged("IsEditingIngredient");
            }
        }

        /// <summary>
        /// Reads -1 when no measurement is chosen; writing looks the id up through
        /// MeasurementManager.
        /// </summary>
        public int MeasurementId
        {
            get
            {
                if (Measurement != null)
                {
                    return Measurement.Id;
                }
                else
                {
                    return -1;
                }
            }
            set
            {
                // Blocks the caller until GetById returns; the result goes through the Measurement
                // setter, so a null result leaves the current measurement and multiplicator as
                // they were.
                Task<MeasurementResponse> task = Task.Run(async () => { return MeasurementManager.Instance.GetById(value); });
                task.Wait();
                try
                {
                    Measurement = task.Result;
                }
                catch (System.Exception)
                {
                }
            }
        }

        public ObservableCollection<MeasurementResponse> MeasurementCollection { get; set; }

        #endregion Public Properties

        #region Binding Variables

        /// <summary>
        /// Each colour getter returns the highlight colour only for the field CurrentInput selects
        /// and white for the rest; CurrentInput's setter raises their change notifications.
        /// </summary>
        public Color PortionUnitColor
        {
            get
            {
                return CurrentInput == StockIngredientCalculatorInput.PortionUnit ? Color.FromHex("ff9522") : Color.White;
            }
        }

        public Color MeasurementColor
        {
            get
            {
                return CurrentInput == StockIngredientCalculatorInput.Measurement ? Color.FromHex("ff9522") : Color.White;
            }
        }

        public Color CostPerUnitColor
        {
            get
            {
                return CurrentInput == StockIngredientCalculatorInput.CostPerUnit ? Color.FromHex("ff9522") : Color.White;
            }
        }

        public Color WastageColor
        {
            get
            {
                return CurrentInput == StockIngredientCalculatorInput.Wastage ? Color.FromHex("ff9522") : Color.White;
            }
        }

        public string Description
        {
            get
            {
                return _description;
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
                return _packaging;
            }
            set
            {
                this._packaging = value;
                OnPropertyChanged("Packaging");
            }
        }

        /// <summary>
        /// Raises notifications for the four colour properties rather than for CurrentInput itself,
        /// which is what moves the highlight between fields.
        /// </summary>
        public StockIngredientCalculatorInput CurrentInput
        {
            get { return _currentInput; }
            set
            {
                _currentInput = value;
                OnPropertyChanged("PortionUnitColor");
                OnPropertyChanged("MeasurementColor");
                OnPropertyChanged("CostPerUnitColor");
                OnPropertyChanged("WastageColor");
            }
        }

        public MeasurementResponse Measurement
        {
            get
            {
                return _measurement;
            }
            set
            {
                // Null is ignored, keeping the previous measurement and multiplicator.
                if (value == null)
                {
                    return;
                }
                this._measurement = value;
                // The field is assigned first because the lambda reads Measurement.Id, which must
                // already be the new value; the call blocks until the multiplicator from that
                // measurement to StockMeasurementId is known.
                Task<double> task = Task.Run(() => { return MeasurementManager.Instance.GetMultiplicator(Measurement.Id, StockMeasurementId); });
                task.Wait();
                MeasurementMultiplicator = task.Result;
                // IngredientCost depends on the multiplicator, so it is notified as well.
                OnPropertyChanged("Measurement");
                OnPropertyChanged("IngredientCost");
            }
        }

        public string PortionUnitString
        {
            get
            {
                // Reading strips a leading zero and writes the result back into the field, so "07"
                // becomes "7".
                return StringWihoutLeadingZero(ref this._portionUnitString);
            }
            set
            {
                // Text that fails validation is dropped with a warning and the previous value
                // stays.
                ConvertToDouble(value, ref this._portionUnitString);
                OnPropertyChanged("PortionUnitString");
                OnPropertyChanged("IngredientCost");
            }
        }

        public double PortionUnit
        {
            get
            {
                // An empty string gives 0; a trailing "." such as "3." still parses as 3. The
                // keypad's point is the decimal separator whatever the device's culture.
                if (PortionUnitString != "")
                {
                    return double.Parse(PortionUnitString, CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }

        public string CostPerUnitString
        {
            get
            {
                return StringWihoutLeadingZero(ref this._costPerUnitstring);
            }
            set
            {
                ConvertToDouble(value, ref this._costPerUnitstring);
                OnPropertyChanged("CostPerUnitString");
                OnPropertyChanged("IngredientCost");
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

        public string WastageString
        {
            get
            {
                return StringWihoutLeadingZero(ref this._wastageString);
            }
            set
            {
                ConvertToDouble(value, ref this._wastageString);
                OnPropertyChanged("WastageString");
                OnPropertyChanged("IngredientCost");
            }
        }

        public double Wastage
        {
            get
            {
                if (WastageString != "")
                {
                    return double.Parse(WastageString, CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }

        protected double WastageMultiplicator
        {
            get
            {
                // Turns a percentage w into the factor 1 / (1 - w): 20 gives 0.2 / 0.8 + 1 = 1.25,
                // so the usable 80% carries the full cost; 0 gives 1, and 100 divides by zero.
                double wastageMultiplicator = Wastage / 100;
                return wastageMultiplicator / (1 - wastageMultiplicator) + 1;
            }
        }

        public double IngredientCost
        {
            get
            {
                // The cost reads 0 until a measurement is chosen, whatever the other fields hold.
                if (Measurement == null)
                {
                    return 0;
                }
                else
                {
                    // For example, portion 250, original size 1000, cost 8, multiplicator 1 and
                    // wastage 20 give 250 / 1000 × 8 × 1 × 1.25 = 2.5.
                    return PortionUnit / OriginalPortionSize * CostPerUnit * MeasurementMultiplicator * WastageMultiplicator;
                }
            }
        }
        #endregion Binding Variables

        #region Public Methods

        /// <summary>
        /// Routes a keypad press into the field CurrentInput selects; the key is the sender's Text,
        /// so the sender must be a Button.
        /// </summary>
        public void OnButtonClicked(object obj, System.EventArgs e)
        {
            string clickedText = (obj as Button).Text;

            if (CurrentInput == StockIngredientCalculatorInput.PortionUnit)
            {
                // Edits the backing field directly, so keypad text does not pass through
                // ConvertToDouble.
                UpdateStringByCalculator(clickedText, ref _portionUnitString);
                OnPropertyChanged("PortionUnitString");
            }
            else if (CurrentInput == StockIngredientCalculatorInput.Wastage)
            {
                UpdateStringByCalculator(clickedText, ref _wastageString);
                OnPropertyChanged("WastageString");
            }
            else if (CurrentInput == StockIngredientCalculatorInput.CostPerUnit)
            {
                UpdateStringByCalculator(clickedText, ref _costPerUnitstring);
                OnPropertyChanged("CostPerUnitString");
            }
            // Measurement has no keypad branch, so a press while it is selected changes no field
            // but still notifies IngredientCost.
            OnPropertyChanged("IngredientCost");
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Appends a key to the field text. "C" resets to "0". While the value is still zero with
        /// no decimal point, the key replaces the text instead, so "0" then "5" gives "5", and "."
        /// gives "0.". A second decimal point is ignored.
        /// </summary>
        protected void UpdateStringByCalculator(string clickedText, ref string property)
        {
            if (clickedText == "." && property.Contains("."))
                return;
            if (clickedText != "C")
            {
                double newValue;
                // A parse failure leaves newValue at 0 and is handled like a zero value.
                double.TryParse(property + clickedText, NumberStyles.Float, CultureInfo.InvariantCulture, out newValue);

                // The decimal-point check lets zeros build up after a point: "0." plus "0" parses
                // to 0 yet becomes "0.0" rather than resetting.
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
        /// Assigns value to the field only if it parses as the amount getters read it; an entry in
        /// progress such as "12." is accepted, a lone "." is not.
        /// </summary>
        protected void ConvertToDouble(string value, ref string property)
        {
            // An empty string skips parsing and is stored, so the amount getters read 0; null
            // throws on EndsWith inside the try and is rejected with the toast.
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
            catch (System.Exception)
            {
                Toaster.Toast("Count is invalid", ToastType.Warning);
                return;
            }
            property = value;
        }

        /// <summary>
        /// Drops one leading zero per call unless the text is "0" or starts with "0.", and stores
        /// the shortened text through ref: "07" gives "7", and "007" gives "07".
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
