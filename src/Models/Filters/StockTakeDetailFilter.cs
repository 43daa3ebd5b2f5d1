/*
 * Holds the filter settings for a stock take detail list and tracks whether they have changed
 * since a saved copy was made. Reset sets the defaults, TakeSnapshot stores a copy of the filter
 * fields, and IsChanged compares the current values against that copy through IsSameFilter.
 * TakeSnapshot must run before IsChanged is read, because the copy starts out null.
 */
using System;
namespace BraneTro.Models.Filters
{
    public class StockTakeDetailFilter
    {
        /// <summary>
        /// Copy made by TakeSnapshot. It never holds a snapshot of its own, and its Keyword and
        /// SearchType stay at their reset values.
        /// </summary>
        StockTakeDetailFilter _snapshot;

        public int CategoryId { get; set; }
        public int TemplateId { get; set; }
        public int StockTakeId { get; set; }
        public int LastStockTakeId { get; set; }
        public int SupplierId { get; set; }
        public bool IsFilterBySupplier { get; set; }
        public bool IsFilterByStockTake { get; set; }
        public bool IsFilterByDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Keyword { get; set; }
        public int SearchType { get; set; }

        public bool IsChanged
        {
            get
            {
                return !_snapshot.IsSameFilter(this);
            }
        }

        public StockTakeDetailFilter()
        {
            Reset();
        }
        public void Reset()
        {
            CategoryId = -1;
            TemplateId = -1;
            StockTakeId = -1;
            LastStockTakeId = -1;
            SupplierId = -1;
            IsFilterByStockTake = false;
            IsFilterByDate = false;
            IsFilterBySupplier = false;
            // Dates are set from the current time here, so IsChanged reports a change after Reset
            // unless TakeSnapshot is called again.
            SetDefaultDate();
            ResetSearch();
        }

        public void ResetSearch()
        {
            SearchType = -1;
            Keyword = "";
        }

        public void SetDefaultDate()
        {
            DateTime dtEnd = DateTime.Now;

            EndDate = dtEnd;
            // AddMonths clamps the day, so from the 31st of a month into a 30-day month the start
            // becomes the 30th.
            StartDate = dtEnd.AddMonths(-1);
        }
        public void TakeSnapshot()
        {
            if (_snapshot != null)
                GC.SuppressFinalize(_snapshot);
            // The copy's constructor runs Reset first, and the initializer then overwrites the
            // compared fields.
            _snapshot = new StockTakeDetailFilter()
            {
                CategoryId = CategoryId,
                TemplateId = TemplateId,
                StockTakeId = StockTakeId,
                LastStockTakeId = LastStockTakeId,
                SupplierId = SupplierId,
                IsFilterByStockTake = IsFilterByStockTake,
                IsFilterByDate = IsFilterByDate,
                IsFilterBySupplier = IsFilterBySupplier,
                StartDate = StartDate,
                EndDate = EndDate
            };        
        }

        public bool IsSameFilter(StockTakeDetailFilter obj)
        {
            // Dates compare to the tick, so two SetDefaultDate calls differ. Keyword and
            // SearchType are not compared, so search edits never make IsChanged true.
            return obj.CategoryId == CategoryId
                    && obj.TemplateId == TemplateId
                    && obj.StockTakeId == StockTakeId
                    && obj.LastStockTakeId == LastStockTakeId
                    && obj.SupplierId == SupplierId
                    && obj.IsFilterByDate == IsFilterByDate
                    && obj.IsFilterByStockTake == IsFilterByStockTake
                    && obj.IsFilterBySupplier == IsFilterBySupplier
                    && obj.StartDate == StartDate
                    && obj.EndDate == EndDate;
        }
    }
}
