/*
 * Loads the line items of one wastage record and keeps a running total of their subtotals. Init
 * sets the record, FetchData appends its items and adds their subtotals to TotalValue, and
 * ClearData resets both lists and the total. FetchData adds to whatever is already there, so
 * reloading needs ClearData first.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;

using XLabs.Forms.Mvvm;
using BraneTro.Repositories;
using BraneTro.Models.Response;

namespace BraneTro.ViewModels
{
    public class WastageDetailViewModel : ViewModel
    {
        public WastageResponse WastageRecord { get; private set; }
        public ObservableCollection<WastageDetailItemViewModel> Items { get; private set; }
        public List<WastageDetailItemViewModel> DeletedItems { get; private set; }
        public double TotalValue { get; private set; }

        public WastageDetailViewModel()
        {
            Items = new ObservableCollection<WastageDetailItemViewModel>();
            DeletedItems = new List<WastageDetailItemViewModel>();
        }

        public void Init(WastageResponse wastage)
        {
            WastageRecord = wastage; 
        }

        public async Task FetchData()
        {
            // Returns without doing anything until Init has been given a record.
            if (WastageRecord == null)
            {
                return;
            }

            var orderedList = await WastageRepository.GetDetail<WastageDetailItemViewModel>(WastageRecord.Id);
            foreach (var item in orderedList)
            {
                // Index is the item's position in Items, so it continues from any items already
                // present.
                item.Index = Items.Count;
                Items.Add(item);
                TotalValue += item.Subtotal;
            }
            NotifyPropertyChanged("TotalValue");
        }

        public void UpdateTotal(double total)
        {
            // Replaces the total with a value the caller computed instead of summing Items again.
            TotalValue = total;
            NotifyPropertyChanged("TotalValue");
        }

        public void ClearData()
        {
            TotalValue = 0;
            Items.Clear();
            DeletedItems.Clear();
        }
    }
}
