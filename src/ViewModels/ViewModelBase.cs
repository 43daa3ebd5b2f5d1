/*
 * Holds the state of an in-page toast (message, title, icon, colour and visibility) as notifying
 * properties a view can bind to. showToast fills them for one of four Toasts kinds, shows the
 * toast and hides it again three seconds later.
 */
using MvvmHelpers;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using BraneTro.Models.Response;

namespace BraneTro.ViewModels
{
    public class ViewModelBase : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bindable toast properties below. Each setter raises its own
        /// lower-camel name, except Icon.
        /// </summary>
        private string _ToastTitle;
        private string _ToastMessage;
        private string _Icon;
        private bool _ToastIsVisible;
        private Color _ToastColor;
        public string toastTitle
        {
            get
            {
                return this._ToastTitle;
            }
            set
            {
                this._ToastTitle = value;
                OnPropertyChanged("toastTitle");
            }
        }
        public string toastMessage
        {
            get
            {
                return this._ToastMessage;
            }set
            {
                this._ToastMessage = value;
                OnPropertyChanged("toastMessage");
            }
        }
        public string Icon
        {
            get
            {
                return this._Icon;
            }
            set
            {
                this._Icon = value;
                OnPropertyChanged("Icon");
            }

        }
        public bool toastIsVisible
        {
            get
            {
                return this._ToastIsVisible;
            }
            set
            {
                this._ToastIsVisible = value;
                OnPropertyChanged("toastIsVisible");
            }
        }
        public Color toastColor
        {
            get
            {
                return this._ToastColor;
            }
            set
            {
                this._ToastColor = value;
                OnPropertyChanged("toastColor");
            }
        }
        public ViewModelBase() {
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and the default kind is Success. Calls
        /// are not coordinated: each hides the toast 3 seconds after it began, whatever toast is
        /// showing then.
        /// </summary>
        public async void showToast(string toastMsg, Toasts toastType=Toasts.Success) {

            this.toastMessage = toastMsg;
            // A value outside the four Toasts members matches no case, leaving the previous
            // colour, title and icon while the new message shows.
            switch(toastType)
            {
                case Toasts.Error:
                    // Colours come from 0–255 channel values with alpha 245, so each toast is
                    // almost opaque.
                    this.toastColor = Xamarin.Forms.Color.FromRgba(255, 24, 24, 245);
                    this.toastTitle = "Error";
                    this.Icon = "Icons/error.png";
                    break;
                case Toasts.Success:
                    this.toastColor = Xamarin.Forms.Color.FromRgba(69, 145, 34, 245);
                    this.toastTitle = "Success";
                    this.Icon = "Icons/success.png";
                    break;
                case Toasts.Info:
                    this.toastColor = Xamarin.Forms.Color.FromRgba(42, 112, 153, 245);
                    this.toastTitle = "Info";
                    this.Icon = "Icons/info.png";
                    break;
                case Toasts.Warning:
                    this.toastColor = Xamarin.Forms.Color.FromRgba(245, 130, 20, 245);
                    this.toastTitle = "Warning";
                    this.Icon = "Icons/warning.png";
                    break;
            }
            this.toastIsVisible = true;
            try
            {
                await Task.Delay(3000);
                this.toastIsVisible = false;

            }
            catch (Exception ex) {

            }
        }
        /// <summary>
        /// Success is 0, the enum's default value, matching showToast's default argument.
        /// </summary>
        public enum Toasts
        {
            Success = 0,
            Error = 1,
            Info = 2,
            Warning = 3
        }
    }
}
