/*
 * Collects a contact's name, email and phone for the given supplier id, rejects a blank email,
 * sends the contact through SupplierRepository.AddContact and toasts the result, closing the page
 * on success or cancel.
 */
using System;
using BraneTro.Repositories;
using Xamarin.Forms;

namespace BraneTro
{
	public partial class AddSupplier : ContentPage
	{
        /// <summary>
        /// Stays 0 when the parameterless constructor is used.
        /// </summary>
        int SupplierId;
		/// <summary>
        /// This is the constructor to add a new contact
        /// </summary>
		/// <param name="supplierId"></param>
		public AddSupplier(int supplierId)
		{
			InitializeComponent();

            SupplierId = supplierId;
		}

        /// <summary>
        /// This is an empty constructor - to not be used
        /// </summary>
        public AddSupplier()
        {
            InitializeComponent();
        }

		async void Save(object sender, EventArgs e) {
            // Only the email is checked; name and phone may be blank or null.
            if (string.IsNullOrWhiteSpace(EmailEntry.Text)) {
                Toaster.Toast("Email address cannot be empty.", ToastType.Error, "Save");
                return;
            }

            // The first callback toasts success and pops the page; the second only toasts, so the
            // page stays open with the entered values.
            await SupplierRepository.AddContact(new ContactRequest {
                SupplierId = SupplierId,
                ContactFirstName = NameEntry.Text,
                Email = EmailEntry.Text,
                PhoneNo = PhoneEntry.Text
            }, () => {
                Toaster.Toast("Contact saved", ToastType.Success, "Save");
                Navigation.PopAsync();
            }, () =>  {
                Toaster.Toast("Contact not saved", ToastType.Error, "Save");
            });
		}

        void Cancel(object sender, EventArgs e){
            Navigation.PopAsync();
        }
	}
}
