/*
 * Turns keypad presses into a stock quantity for one order line. OnButtonClicked appends each
 * button's text to the raw expression. The Expression setter evaluates it with MathParser unless
 * it ends in an operator, and writes the result to Quantity. Quantity's setter raises SubTotal and
 * OrderTotal. OnButtonClicked takes the old SubTotal out of OrderTotal before the edit and adds
 * the new one back after it, so OrderTotal carries this line's change.
 */
using MvvmHelpers;
using System;
using BraneTro.ViewModels;
using Xamarin.Forms;
using Mathos.Parser;


namespace BraneTro.ViewModels.Components
{
    public class StockCalculatorViewModel : BaseViewModel
    {

        /// <summary>
        /// Raw text as typed; the Expression property exposes a filtered view of it for display.
        /// </summary>
        private string _Expression = "";

        protected string _description;
        protected double _orderTotal;
        protected string _unit;
        protected string _parLevel;
        protected bool _isNavigationButtonVisible;
        public double OriginalSubTotal { get; set; }
        public bool IsNavigationButtonVisible
        {
            get
            {
                return this._isNavigationButtonVisible;
            }
            set
            {
                this._isNavigationButtonVisible = value;
                OnPropertyChanged("IsNavigationButtonVisible");
            }
        }
        public StockCalculatorViewModel()
        {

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
        public string ParLevel
        {
            get
            {
                return this._parLevel;
            }
            set
            {
                this._parLevel = value;
                OnPropertyChanged("ParLevel");
            }
        }
        public string Unit
        {
            get
            {
                return this._unit;
            }
            set
            {
                this._unit = value;
                OnPropertyChanged("Unit");
            }
        }
        /// <summary>
        /// The getter shows the text only when it holds an operator or an 'E'. Plain numbers
        /// therefore display as a single space, while sums and the 'ERROR' marker are shown.
        /// </summary>
        public string Expression
        {
            get
            {

                if (_Expression != null)
                {
                    if (_Expression.IndexOfAny("+-*/E".ToCharArray()) != -1)
                    {
                        return this._Expression;
                    }

                }
                return " ";


            }
            set
            {
                try
                {
                    string tempExpression=value;
                    this._Expression = value;
                    // An empty value makes this index -1, and a null value fails on Length. Both
                    // land in the outer catch, giving 'ERROR' and Quantity 0.
                    switch (this._Expression[tempExpression.Length-1])
                    {
                        // A trailing operator means the sum is unfinished, so Quantity is left
                        // unchanged until the next operand arrives.
                        case '+':
                        case '-':
                        case '*':
                        case '/':
                            string prev;
                            prev=this._Expression.Substring(0,this._Expression.Length-1);
                            break;
                        default: try
                            {
                                object result = null;
                                MathParser parser = new MathParser();
                                result =parser.Parse(tempExpression);

                                this.Quantity = (double)result;

                            }
                            catch (Exception ex)
                            {
                                // A parse or cast failure marks the text 'ERROR' and zeroes
                                // Quantity; the next key press in OnButtonClicked replaces the
                                // marker with '0'.
                                this._Expression = "ERROR";
                                this.Quantity = 0;
                            }
                            break;
                    }


                }
                catch(Exception ex){
                    this.Quantity = 0;
                    this._Expression = "ERROR";
                }

                OnPropertyChanged("Expression");
            }
        }
        public double Quantity
        {
            get
            {
                return this._quantity;
            }
            set
            {
                // SubTotal is derived from quantity, so its notification is raised here, and
                // OrderTotal's too.
                this._quantity = value;
                OnPropertyChanged("Quantity");
                OnPropertyChanged("SubTotal");
                OnPropertyChanged("OrderTotal");
            }
        }
        public double Price
        {
            get
            {

                return this._price;
            }
            set
            {
                this._price = value;
                OnPropertyChanged("Price");
            }
        }
        /// <summary>
        /// Computed on demand from the quantity field and Price. Price's setter raises only Price,
        /// so a price change does not notify SubTotal.
        /// </summary>
        public double SubTotal
        {
            get
            {
                return _quantity * Price;
            }
        }
        public double OrderTotal
        {
            get
            {
                return this._orderTotal;
            }
            set
            {
                this._orderTotal = value;
                OnPropertyChanged("OrderTotal");
            }
        }

        /// <summary>
        /// Example: OrderTotal 50, Price 2 and text '3' give SubTotal 6. Pressing '5' drops
        /// OrderTotal to 44. The text becomes '35', so Quantity is 35 and SubTotal 70, and
        /// OrderTotal ends at 114.
        /// </summary>
        public void OnButtonClicked(object obj, EventArgs e) {


            // Stopping the propert changed event and using this to manually trigger Order toatal update
            OrderTotal -= SubTotal;

            string btn_value = (obj as Button).Text;
            if (this._Expression == "ERROR")
            {
                this._Expression = "0";
            }
            if (btn_value != "C")
            {
                // A lone '0' is replaced rather than extended, except that '.' becomes '0.'. 'C'
                // resets the text to '0', which parses to Quantity 0.
                if (this._Expression != "0")
                {
                    this.Expression = this._Expression + btn_value;
                }
                else
                {
                    this.Expression = btn_value == "." ? "0." : btn_value;
                }
            }
            else
            {
                this.Expression = "0";
            }
            OrderTotal += SubTotal;
        }
        private double _quantity;
        protected double _price;
    }
}
