/*
 * Bundles a list of recipe ids with one requisition supplier id and one outlet id.
 */
using System.Collections.Generic;

namespace BraneTro.Models.Request
{
    public class RecipeStockRequestWrapper
    {
        public List<int> recipeIds { get; set; }
        public int requisitionSupplierId { get; set; }
        public int requisitionOutletId { get; set; }

    }
}
