/*
 * Response whose data list holds stock search results as view model items.
 */
using System.Collections.Generic;
using BraneTro.ViewModels;

namespace BraneTro.Models.Response
{
    public class SearchStockResponse: BaseResponse
    {
        public List<SearchStockListItemViewModel> data { get; set; }

    }
}
