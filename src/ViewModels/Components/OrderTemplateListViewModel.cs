/*
 * Holds the order templates a view binds to, and reloads them from the stock order repository
 * filtered by a keyword, replacing the whole collection each time.
 */
using MvvmHelpers;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using BraneTro.Repositories;
namespace BraneTro.ViewModels.Components
{
    public class OrderTemplateListViewModel : BaseViewModel
    {
        public ObservableCollection<OrderTemplateResponse> Templates { get; set; }
        public OrderTemplateListViewModel()
        {
            Templates = new ObservableCollection<OrderTemplateResponse>();

        }
        public async Task GetTemplates(string keyword = "")
        {
            Templates = new ObservableCollection<OrderTemplateResponse>(await StockOrderRepository.GetStockOrderTemplates(keyword));

            // Templates has no notifying setter, so the swap is announced here.
            OnPropertyChanged("Templates");
        }
    }
}
