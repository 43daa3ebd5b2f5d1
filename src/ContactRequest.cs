/*
 * Contact payload whose defaults are -1 for the contact, supplier and outlet ids, a placeholder
 * first name and empty strings for the other text fields, marked active and not primary.
 */
namespace BraneTro
{
	public class ContactRequest
	{
		public int ContactId { get; set; } = -1;
		public string ContactFirstName { get; set; } = "Contact Name";
		public string PhoneNo { get; set; } = "";
		public string Phone2 { get; set; } = "";
		public string Phone3 { get; set; } = "";
		public string FaxNo { get; set; } = "";
		public string Email { get; set; } = "";
		public string Website { get; set; } = "";
		public string Notes { get; set; } = "";
		public int SupplierId { get; set; } = -1;
		public bool IsPrimary { get; set; } = false;
		public bool IsActive { get; set; } = true;
		public int OutletId{ get; set; } = -1;
	}
}
