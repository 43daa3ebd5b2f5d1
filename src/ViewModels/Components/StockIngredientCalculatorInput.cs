/*
 * Names which calculator field is being edited for a stock ingredient. None is 0, meaning no
 * field.
 */
using BraneTro.Models.Response;
using BraneTro.Service;
using Xamarin.Forms;

namespace BraneTro.ViewModels.Components
{
    #region [ StockIngredientCalculatorInput ]
    public enum StockIngredientCalculatorInput
    {
        None = 0,
        PortionUnit = 1,
        Measurement = 2,
        CostPerUnit = 3,
        Wastage = 4
    }
    #endregion


}
