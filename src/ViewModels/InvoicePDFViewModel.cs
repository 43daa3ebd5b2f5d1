/*
 * Holds a single PDF link, set through Init, for a view to read.
 */
using XLabs.Forms.Mvvm;

namespace BraneTro.ViewModels
{
	public class InvoicePDFViewModel : ViewModel
	{
		public string PDFLink { get; private set; }

		public InvoicePDFViewModel () :
		base()
		{
		}

		public void Init(string pdfLink)
		{
			PDFLink = pdfLink;
		}
	}
}
