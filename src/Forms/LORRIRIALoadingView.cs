/*
 * A bare View holding a plain IsRunning flag that raises no notification.
 */
using Xamarin.Forms;

namespace BraneTro.Forms
{
    public class LORRIRIALoadingView : View
    {
		public bool IsRunning { get; set; }

		public LORRIRIALoadingView()
		{
            
		}
    }
}
