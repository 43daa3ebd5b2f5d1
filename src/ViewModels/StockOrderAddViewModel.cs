using BraneTro.Models.Response;
using BraneTro.Repositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using XLabs.Ioc;
using Xamarin.Forms.PlatformConfiguration;

namespace BraneTro.ViewModels
{
    public class StockOrderAddViewModel : ViewModelBase
    {

        protected string _orderNumber;
        protected DateTime _orderDate;
        protected List<StockCategoryResponse> _categories;

        /// <summary>
        /// Stock Order Number
        /// </summary>
        public string OrderNumber
        {
            get => _orderNumber;
            set
            {
                _orderNumber = value;
                OnPropertyChanged("OrderNumber");
            }
        }

        /// <summary>
        /// Stock Order Date
        /// </summary>
        public DateTime OrderDate { get; set; }

        /// <summary>
        /// Selected supplier
        /// </summary>
        public SupplierResponse Supplier { get; set; }

        /// <summary>
        /// Selected template
        /// </summary>

        public OrderTemplateResponse Template { get; set; }
        /// <summary>
        /// List of categories
        /// </summary>
        public List<StockCategoryResponse> Categories
        {
            get => _categories;
            set
            {
                _categories = value;
                OnPropertyChanged("Categories");
            }
        }

        /// <summary>
        /// Selected category
        /// </summary>
        public StockCategoryResponse Category { get; set; }




        public StockOrderAddViewModel()
        {
            // Always true here, since the field is only set by this constructor or the setter.
            if (string.IsNullOrEmpty(_orderNumber))
            {
                //set reference number default
                //using temporary order number 
                //based on date + time
                _orderNumber = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            }
            // Fire-and-forget: the constructor returns before Categories is filled, and a failure
            // inside the task is not observed here.
            GetCategories();

        }

        /// <summary>
        /// Get stock categories
        /// </summary>
        /// <returns></returns>
        private async Task GetCategories()
        {
            // Categories raises its change when it is assigned, so a view bound before this point
            // is told of the list.
            Categories = await StockRepository.GetCategories(-1, false, false);
        }

    }
}
