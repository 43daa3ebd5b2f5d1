/*
 * Holds the date, description and template choices for starting a stock take. The date defaults to
 * today and date checking is off by default. ValidateDate asks StockTakeRepository about the
 * chosen date. GetTemplates appends the repository's templates to Templates.
 */
using System;
using XLabs.Forms.Mvvm;
using System.Collections.ObjectModel;
using BraneTro.Repositories;
using System.Threading.Tasks;

namespace BraneTro.ViewModels
{

    public class StockTakeAddViewModel: ViewModel
    {


		// --------------------------------------------
		// #property
		// --------------------------------------------

		protected DateTime _date;
		protected String _description;

		// #output
		public ObservableCollection<StockTakeAddTemplateItemViewModel> Templates { get; set; }

		public DateTime Date
		{
			get { return _date; }
			set { SetProperty(ref _date, value); }
		}

		public String Description
		{
			get { return _description; }
			set { SetProperty(ref _description, value); }
		}

		public bool ShouldCheckDate
		{
			get;
			set;
		}

		// --------------------------------------------
		// #constructor 
		// --------------------------------------------

		public StockTakeAddViewModel()
		{
			Date					= DateTime.Today;
			ShouldCheckDate			= false;
			Templates				= new ObservableCollection<StockTakeAddTemplateItemViewModel>();
		}


		/// <summary>
		/// Returns -1 when ShouldCheckDate is false or when the first callback runs; when the
		/// second callback runs, it returns the stock take id that callback passes. The value is
		/// read after the repository call is awaited.
		/// </summary>
		public async Task<int> ValidateDate()
        {
			var valid		= -1;
			if(this.ShouldCheckDate)
            {
				await StockTakeRepository.CheckAvaiableDate(this.Date, () => {
					valid				= -1;
				}, (stockTakeId) => {
					valid 				= stockTakeId;
				});
			}
			return valid;
        }

		public void ClearTemplates()
        {
			Templates.Clear();
        }

		/// <summary>
		/// Appends without clearing, so calling it twice lists each template twice unless
		/// ClearTemplates runs in between.
		/// </summary>
		public async Task GetTemplates()
		{
			var items				= await StockTakeRepository.GetTemplates<StockTakeAddTemplateItemViewModel>();
			foreach ( var item in items )
			{
				Templates.Add(item);
			}
		}

	}

}
