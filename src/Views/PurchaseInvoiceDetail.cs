/*
 * Shows one purchase invoice for editing. The constructor that takes a PurchaseInvoiceViewModel
 * binds it to the page. When the invoice has no supplier name, it builds a hidden sliding
 * SupplierList, and on phones it also fills a Picker in the background. It then picks toolbar
 * commands from the view model's ShouldNotUpdateData, ShouldUpdateData and PdfDoesNotExist flags
 * and shows the stored photo in a web view. Both the add-items and submit paths run
 * CanUpdateInvoiceData first, which copies the form into the view model only when every check
 * passes. Photos come from the camera or gallery after a permission check and are stored on the
 * view model, whose upload and create calls report back through success and failure callbacks that
 * hide the busy indicator and navigate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using BraneTro.Models.UI;
using BraneTro.Repositories;
using BraneTro.ViewModels;
using BraneTro.Views.Components;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTro.Forms;
using XLabs.Forms.Mvvm;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseInvoiceDetail : ContentPage
    {
        /// <summary>
        /// Cached view model. The constructor sets it, or the ViewModel property fills it lazily
        /// from BindingContext when the parameterless constructor was used.
        /// </summary>
        private PurchaseInvoiceViewModel _viewModel;

        /// <summary>
        /// Returns the cached instance and fills it on first read from BindingContext. A
        /// BindingContext of another type gives null, which OnAppearing checks for.
        /// </summary>
        private PurchaseInvoiceViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = BindingContext as PurchaseInvoiceViewModel;
                }
                return _viewModel;
            }
            set
            {
                _viewModel = value;
            }
        }

        /// <summary>
        /// Created only in the constructor when the view model has no supplier name, so it stays
        /// null for an invoice that already has one.
        /// </summary>
        private SupplierList supplierList;
        /// <summary>
        /// Holds the phone supplier load so the constructor can start it without awaiting. Nothing
        /// in this class awaits it.
        /// </summary>
        private Task Initialization;

        /// <summary>
        /// Builds the page without a view model, so ViewModel falls back to whatever BindingContext
        /// is assigned later.
        /// </summary>
        public PurchaseInvoiceDetail()
        {
            InitializeComponent();
        }
        
        public PurchaseInvoiceDetail(PurchaseInvoiceViewModel viewModel)
        {
            InitializeComponent();

            // On a new instance the field is still null here, so the argument is stored.
            if (_viewModel == null)
            {
                _viewModel = viewModel;
            }

            BindingContext = _viewModel;

            // A missing supplier name means the user must choose one. The list starts hidden in
            // grid column 0, row 1, where ExpandSupplierList animates it open.
            if (_viewModel.SupplierName == null)
            {
                SelectSupplierButton.Text = "Select a supplier";

                supplierList = new SupplierList
                {
                    HeightRequest = 400,
                    WidthRequest = 400,
                    IsVisible = false
                };

                supplierList.ItemChanged = OnSupplierSelect;

                TheGrid.Children.Add(supplierList, 0, 1);

                // On phones the picker replaces the button. The load runs unawaited, so
                // SupplierPicker stays empty until GetSuppliers completes.
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    Initialization = SetupSuppliersAsync();
                }
            }

            // An invoice not to be updated and without a PDF gets only Save, which uploads a
            // photo. An updatable one without a PDF gets Add items and Submit. Any other
            // combination of flags gets no toolbar items.
            if (_viewModel.ShouldNotUpdateData && _viewModel.PdfDoesNotExist)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Icon = "save.png",
                    Text = "Save",
                    Command = new Command(async (obj) => await AttachImageToExistingInvoice())
                });
            } else if (_viewModel.ShouldUpdateData && _viewModel.PdfDoesNotExist)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Icon = "additems.png",
                    Text = "Add items",
                    Command = new Command(async (obj) => await AddNewItems())
                });
                ToolbarItems.Add(new ToolbarItem
                {
                    Icon = "submit.png",
                    Text = "Submit",
                    Command = new Command((obj) => CreateInvoiceWithoutAddingItems())
                });
            }

            // Without a PDF, the preview is an HTML img tag that points at PhotoPath and is scaled
            // to the view's full width.
            if (_viewModel.PdfDoesNotExist)
            {
                var htmlSource = new HtmlWebViewSource();
                htmlSource.Html = @"<img src='" + _viewModel.PhotoPath + "' style='width:100%;'/>";
                InvoicePdfView.Source = htmlSource;
            }
        }

        /// <summary>
        /// Shows the picker only when the invoice data can be updated and hides the button. It then
        /// loads suppliers with an empty string argument and copies each SupName, in order, into
        /// the picker items.
        /// </summary>
        private async Task SetupSuppliersAsync()
        {
            SupplierPicker.IsVisible = ViewModel.ShouldUpdateData;
            SelectSupplierButton.IsVisible = false;

            await _viewModel.GetSuppliers("");

            Toaster.Log(_viewModel.Suppliers.Count);

            var list = new List<string>();

            foreach (var supplier in _viewModel.Suppliers)
            {
                list.Add(supplier.SupName);
            }

            SupplierPicker.ItemsSource = list;
        }

        /// <summary>
        /// Selects the view model's supplier in the picker each time the page appears. When that
        /// name is not among the items, for example before the phone load finishes, nothing is
        /// selected.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel != null)
            {
                if (ViewModel.SupplierName != null)
                {
                    string supplier = SupplierPicker.Items.FirstOrDefault(x => x == ViewModel.SupplierName);
                    if (supplier != null)
                    {
                        SupplierPicker.SelectedItem = supplier;
                    }
                }
            }
        }

        protected void ExpandSupplierList()
        {
            // The list is made only for an invoice opened without a supplier.
            if (supplierList == null)
            {
                return;
            }
            supplierList.IsVisible = true;
            // Grows HeightRequest from 0 to 400 with a 16 ms rate over 500 ms. The collapse
            // animation uses the same "Loop" name on the same list.
            supplierList.Animate("Loop", (v) => supplierList.HeightRequest = v, 0, 400, 16, 500, Easing.SpringOut);
        }

        protected void CollapseSupplierList()
        {
            // Runs the reverse, from 400 to 0, and hides the list only in the finished callback,
            // so the shrink stays visible.
            supplierList.Animate("Loop", (v) => supplierList.HeightRequest = v, 400, 0, 16, 500, Easing.SpringIn, (d,b) => supplierList.IsVisible = false);
        }

        /// <summary>
        /// Set as the list's ItemChanged callback, so it always collapses the list. A null supplier
        /// resets the button caption but leaves the view model's supplier as it was, while a real
        /// one stores both its id and its name.
        /// </summary>
        public void OnSupplierSelect(SupplierResponse supplier)
        {
            CollapseSupplierList();
            if (supplier != null)
            {
                SelectSupplierButton.Text = supplier.SupName;
            } else
            {
                SelectSupplierButton.Text = "Select a Supplier";
            }

            if (supplier != null)
            {
                _viewModel.SupplierId = supplier.SupId;
                _viewModel.SupplierName = supplier.SupName;
            }
        }

        /// <summary>
        /// Unfocusing the four entries dismisses the keyboard before the list opens. The button
        /// then toggles the list between open and closed.
        /// </summary>
        public void OnSelectSupplierButtonClicked(object sender, EventArgs args)
        {
            //Hide keyboard
            TaxTextBox.Unfocus();
            TotalAmountTextBox.Unfocus();
            InvoiceNumberTextBox.Unfocus();
            OrderDiscountTextBox.Unfocus();

            if (supplierList != null && supplierList.IsVisible == true)
            {
                CollapseSupplierList();
                return;
            }

            ExpandSupplierList();
        }

        /// <summary>
        /// Sets InvoiceId to -1 before validating. Only a valid form opens StockList, whose
        /// InitPurchaseInvoice receives this same view model.
        /// </summary>
        protected async Task AddNewItems()
        {
            _viewModel.InvoiceId = -1;
            if (CanUpdateInvoiceData())
            {
                await Service.Routing.NavPage.PushAsync(ViewFactory.CreatePage(typeof(StockListViewModel), (vm, page) => {
                    (page as StockList).InitPurchaseInvoice(_viewModel);
                }) as StockList);
            }
        }

        /// <summary>
        /// With no image bytes yet, Save only offers the photo prompt and returns, so the user must
        /// tap Save again after choosing a photo.
        /// </summary>
        protected async Task AttachImageToExistingInvoice()
        {
            if(_viewModel.ImageByteArray == null || _viewModel.ImageByteArray.Length == 0)
            {
                await AttachImage();
                return;
            }

            PopupController.ShowIndicator(true);

            // On success it returns to the root page, opens the invoice page and refreshes it when
            // it is a PurchaseInvoiceList. If that navigation throws, it tries opening the invoice
            // page once more.
            await _viewModel.UploadInvoiceImage(async (successMessage) =>
            {
                PopupController.ShowIndicator(false);
                Toaster.Toast(successMessage, ToastType.Success);

                try
                {
                    await Service.Routing.NavPage.PopToRootAsync(false);   
                    await Service.Routing.OpenPageOrLogin(LORRIRIAPage.Invoice);

                    (Service.Routing.NavPage.CurrentPage as PurchaseInvoiceList)?.RefreshData();
                }
                catch (Exception e)
                {
                    await Service.Routing.OpenPageOrLogin(LORRIRIAPage.Invoice);
                }
            }, (failureMessage) =>
            {
                PopupController.ShowIndicator(false);
                Toaster.Toast(failureMessage, ToastType.Error);
            });
        }

        /// <summary>
        /// Declared async void because the toolbar Command calls it synchronously. Exceptions from
        /// validation or from the create call end in the outer catch.
        /// </summary>
        protected async void CreateInvoiceWithoutAddingItems()
        {
            try
            {
                _viewModel.InvoiceId = -1;
                if (CanUpdateInvoiceData())
                {
                    PopupController.ShowIndicator(true);

                    await _viewModel.CreateInvoiceWithoutItems((successMessage) =>
                    {
                        Toaster.Toast(successMessage, ToastType.Success);
                        // Starts navigation to stock receive before hiding the indicator. A
                        // failure while hiding it shows a warning and is reported through
                        // SendEmailRepository.
                        Service.Routing.OpenPage(LORRIRIAPage.StockReceive);

                        try
                        {
                            PopupController.ShowIndicator(false);
                        } catch(Exception e)
                        {
                            Toaster.Toast("Animation Error Occurred ", ToastType.Warning);
                            SendEmailRepository.SendError(1043, "Animation Error " + e, "CreateInvoiceWithoutAddingItems");
                        }

                        Toaster.Log("Past the animation error");
                    }, (failureMessage) =>
                    {
                        Toaster.Toast(failureMessage, ToastType.Error);
                        PopupController.ShowIndicator(false);
                    });
                }
            } catch (Exception)
            {

            }
        }

        /// <summary>
        /// Checks run in this order: tax, total, discount, invoice number, supplier, photo. The
        /// first failure shows a toast, focuses the control concerned and returns false. The view
        /// model is written only after every check passes, and empty numeric boxes count as 0. For
        /// example, tax "" and total "12.5" store TotalTax 0 and TotalAmount 12.5.
        /// </summary>
        protected bool CanUpdateInvoiceData()
        {
            double tax = 0;
            double total = 0;
            double discount = 0;

            //Hide keyboard
            TaxTextBox.Unfocus();
            TotalAmountTextBox.Unfocus();
            InvoiceNumberTextBox.Unfocus();
            OrderDiscountTextBox.Unfocus();

            try
            {
                // Double.Parse uses the current culture, so the decimal separator follows device
                // settings. A parse that succeeds or is skipped resets the text colour from red to
                // black.
                if (TaxTextBox.Text.Length > 0)
                {
                    tax = Double.Parse(TaxTextBox.Text);
                }
                TaxTextBox.TextColor = Color.Black;
            }
            catch (FormatException)
            {
                Toaster.Toast("Wrong number in tax box", ToastType.Warning);
                TaxTextBox.TextColor = Color.Red;
                TaxTextBox.Focus();
                return false;
            }

            try
            {
                if (TotalAmountTextBox.Text.Length > 0)
                {
                    total = Double.Parse(TotalAmountTextBox.Text);
                }
                TotalAmountTextBox.TextColor = Color.Black;
            }
            catch (FormatException)
            {
                Toaster.Toast("Wrong number in total box", ToastType.Warning);
                TotalAmountTextBox.TextColor = Color.Red;
                TotalAmountTextBox.Focus();
                return false;
            }

            try
            {
                if (OrderDiscountTextBox.Text.Length > 0)
                {
                    discount = Double.Parse(OrderDiscountTextBox.Text);
                }
                OrderDiscountTextBox.TextColor = Color.Black;
            }
            catch (FormatException)
            {
                Toaster.Toast("Wrong number in discount box", ToastType.Warning);
                OrderDiscountTextBox.TextColor = Color.Red;
                OrderDiscountTextBox.Focus();
                return false;
            }                        
            
            if (String.IsNullOrEmpty(InvoiceNumberTextBox.Text))
            {
                Toaster.Toast("Please input an invoice number", ToastType.Warning);

                InvoiceNumberTextBox.Focus();
                return false;
            }

            if (_viewModel.SupplierName == null)
            {
                Toaster.Toast("Please select a supplier", ToastType.Warning);

                // Phones focus the picker to open it and tablets open the sliding list. Other
                // idioms get only the toast.
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        SupplierPicker.Focus();
                        break;
                    case TargetIdiom.Tablet:
                        ExpandSupplierList();
                        break;
                }
                return false;
            }

            if (_viewModel.ImageByteArray == null || _viewModel.ImageByteArray.Length == 0)
            {
                Toaster.Toast("Please attach a photo", ToastType.Warning);
                // Starts the photo prompt without awaiting it and still returns false, so the save
                // must be repeated after a photo is picked.
                AttachImage();
                return false;
            }
            _viewModel.InvoiceNumber = InvoiceNumberTextBox.Text;
            _viewModel.InvoiceDate = PurchaseInvoiceDatePicker.Date;
            _viewModel.TotalAmount = total;
            _viewModel.TotalTax = tax;
            _viewModel.Discount = discount;

            return true;
        }

        /// <summary>
        /// Event-handler wrapper around AttachImage that ignores any exception it throws.
        /// </summary>
        async void AddPhoto(object sender, EventArgs e)
        {
            try
            {
                await AttachImage();
            }catch(Exception)
            {
            }
        }
        
        async Task AttachImage()
        {
            Toaster.Log("What kind of camera toaster");
            // Cancel gives a string that matches neither case, so nothing happens.
            var action = await DisplayActionSheet("Attach a photo", "Cancel", null, "Use Camera", "Open Gallery");

            switch (action)
            {
                case "Use Camera":
                    Toaster.Log("camera chosen");
                    // NewOpenCamera and NewOpenGallery are async void, so AttachImage returns
                    // before the photo has been taken or picked.
                    NewOpenCamera();
                    break;
                case "Open Gallery":
                    Toaster.Log("gallery chosen");
                    NewOpenGallery();
                    break;
            }
        }

        /// <summary>
        /// Checks the Photos permission and shows the explanation alert when the platform asks for
        /// one. It then requests the permission and continues only when the final status is
        /// Granted.
        /// </summary>
        async void NewOpenGallery()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
                    {
                        await DisplayAlert("Photo library Access", "BraneTro needs access to your photos to add a photo of a recipt.", "Okay");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Photos))
                        status = results[Permission.Photos];
                }

                if (status == PermissionStatus.Granted)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DisplayAlert("Photos Not Supported", "Permission not granted to photos.", "OK");
                        return;
                    }

                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium
                    });
                    

                    if (file == null)
                        return;

                    // Stores the path, a lazily opened ImageSource and the bytes on the view
                    // model. CanUpdateInvoiceData and AttachImageToExistingInvoice check only the
                    // bytes.
                    ViewModel.PhotoPath = file.Path;
                    ImageSource imgSrc = ImageSource.FromStream(() =>
                    {
                        var stream = file.GetStream();
                        file.Dispose();
                        return stream;
                    });

                    ViewModel.ImageSource = imgSrc;

                    ViewModel.ImageByteArray = await GetBytes(file.GetStream());
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Follows the same permission flow as NewOpenGallery but for the camera, and it also turns
        /// away devices with no usable camera. A refused permission shows an alert, and any
        /// exception is only logged.
        /// </summary>
        async void NewOpenCamera()
        {
            try
            {
                Toaster.Log("camera");

                Toaster.Log("Open Camera");

                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);


                Toaster.Log("Got status");

                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await DisplayAlert("Camera Access", "BraneTro needs access to your camera to take a photo of a recipt.", "Okay");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Camera))
                        status = results[Permission.Camera];
                }

                Toaster.Log("Passed first point");
                

                    if (status == PermissionStatus.Granted)
                {
                    
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("No Camera", "No camera avaialble.", "OK");
                        return;
                    }

                    Toaster.Log("About ot open camera");

                    // On phones, orientation is unlocked for the camera and locked to landscape
                    // again once it returns. Relocking happens before the null-file check, so it
                    // also runs when the user cancels.
                    if(Device.Idiom == TargetIdiom.Phone)
                    {
                        CrossDeviceOrientation.Current.UnlockOrientation();
                    }

                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium,
                        Directory = "Sample",
                        Name = "test.jpg"
                    });

                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
                    }

                    if (file == null)
                        return;

                    ViewModel.PhotoPath = file.Path;
                    ImageSource imgSrc = ImageSource.FromStream(() =>
                    {
                        var stream = file.GetStream();
                        file.Dispose();
                        return stream;
                    });

                    ViewModel.ImageSource = imgSrc;

                    ViewModel.ImageByteArray = await GetBytes(file.GetStream());

                    return;
                }
                else
                {
                    await DisplayAlert("Camera Access Denied", "Can't take photo", "Okay");
                }
            }
            catch (Exception e)
            {
                Toaster.Log("Could not get a photo \n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Rewinds the source to its start, copies it into a memory stream and returns the bytes.
        /// The source must be seekable, and it is left open.
        /// </summary>
        public async Task<byte[]> GetBytes(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var memStream = new MemoryStream();
            await stream.CopyToAsync(memStream);
            memStream.Seek(0, SeekOrigin.Begin);

            var imgBytes = memStream.ToArray();
            memStream.Dispose();

            return imgBytes;
        }

        /// <summary>
        /// Focus handler for the phone picker. It copies the chosen name to the view model and
        /// takes the id of the first supplier whose SupName matches, so duplicate names resolve to
        /// the first match.
        /// </summary>
        private void MobileSupplierChosen(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(SupplierPicker.SelectedItem as string))
            {
                _viewModel.SupplierName = SupplierPicker.SelectedItem as string;
                _viewModel.SupplierId = _viewModel.Suppliers.FirstOrDefault(x => x.SupName == _viewModel.SupplierName).SupId;
            }
        }
    }
}
