/*
 * Names the cost per unit, quantity and Qbm fields of the wastage calculator.
 */
using BraneTro.Models.Response;
using BraneTro.Service;
using Xamarin.Forms;

namespace BraneTro.ViewModels.Components
{
    public enum WastageCalculatorInput
    {
        CostPerUnit,
        Quantity,
        Qbm
    }
}
