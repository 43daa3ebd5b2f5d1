/*
 * Wraps a stock order response as a bindable row that tracks whether it is selected and whether
 * its details are shown. Setting either flag raises PropertyChanged, so bound views update.
 */
using BraneTro.Models.Response;
using Microsoft.AppCenter.Analytics;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class LinkPDFOrderItemViewModel : StockOrderResponse, INotifyPropertyChanged
    {
        #region Observable Properties

        protected bool _isDetailsShowing;
        public bool IsDetailsShowing
        {
            get
            {
                return _isDetailsShowing;
            }
            set
            {
                _isDetailsShowing = value;
                OnPropertyChanged("IsDetailsShowing");
            }
        }

        protected bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Only SelectText is announced, so the check-mark text refreshes whenever
                // selection changes.
                OnPropertyChanged("SelectText");
            }
        }

        public String SelectText { 
            get
            { 
                if(_isSelected)
                {
                    // Concatenating an empty string with the char gives a one-character string
                    // holding the check mark (U+2713).
                    return ""+'\u2713';
                }
                return "";
            } 
        }

        public List<StockOrderItemResponse> Items { get; set; }

        #endregion

        #region PropertyChangedListener

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged has no subscribers yet, so these assignments only set both flags to
        /// false.
        /// </summary>
        public LinkPDFOrderItemViewModel()
        {
            IsSelected = false;
            IsDetailsShowing = false;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and raising is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
