/*
 * A WebView subclass that adds nothing and has an empty constructor.
 */
using Xamarin.Forms;

namespace BraneTro.Forms
{
	public class CTBPDFView: WebView
	{
		public CTBPDFView()
		{
			
		}
	}

}
