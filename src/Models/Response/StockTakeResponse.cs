/*
 * One stock take with its date, description, outlet, total value and per-template counts. Also an
 * observable collection grouping stock takes under a month name and its short form, which raises
 * change events as items are added or removed.
 */
using System; 
using Xamarin.Forms;
using System.Collections.Generic;

namespace BraneTro.Models.Response
{
    public class StockTakeResponse
    {
        public int StockTakeId { get; set; }
        public DateTime StocktakeDate { get; set; }
        public string StocktakeDesc { get; set; }
        public string OutletName { get; set; }
        public double TotalStockValue { get; set; }
        public List<StockTakeCount> StocktakeTemplates { get; set; }

        public StockTakeResponse()
        {
        }
    }

    public class StockTakeGroupResponse : System.Collections.ObjectModel.ObservableCollection<StockTakeResponse>
    {

        public string Month { get; set; }
        public string MonthShort { get; set; }

        public StockTakeGroupResponse(string month, string monthShort)
        {
            this.Month = month;
            this.MonthShort = monthShort;
        }
    }
}
