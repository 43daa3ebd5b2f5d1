/*
 * One count of a stock-take template: the ids involved, the stock-take date, description and
 * template name, and when and by whom it was counted.
 */
using System;

namespace BraneTro.Models.Response
{
    public class StockTakeCount
    {

        public int StocktakeTemplateCountId { get; set; }

        public int StocktakeTemplateId { get; set; }

        public int StocktakeId { get; set; }

        public DateTime StocktakeDate { get; set; }

        public string StocktakeDesc { get; set; }

        public string StocktakeTemplateName { get; set; }

        public DateTime countTime { get; set; }

        public String CountBy { get; set; }
    }
}
