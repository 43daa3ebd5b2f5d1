/*
 * Names the quantity, price, tax and discount fields of the stock receive calculator.
 */
using BraneTro.Service;
using Xamarin.Forms;

namespace BraneTro.ViewModels.Components
{
    public enum StockReceiveCalculatorInput
    {
        Quantity,
        Price,
        Tax,
        Discount
    }
}
