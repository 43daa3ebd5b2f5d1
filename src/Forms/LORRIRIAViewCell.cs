using System;
using Xamarin.Forms;

namespace BraneTro.Forms
{
    public class LORRIRIAViewCell : ViewCell
    {
		public event Action OnRowResize;

		public bool ShowSelectionHighlight { get; set; }

		public LORRIRIAViewCell()
		{
            ShowSelectionHighlight = true;
		}

        /// <summary>
        /// Asks whoever subscribed to recompute this row's height. It does nothing with no
        /// subscriber.
        /// </summary>
        protected void UpdateRowHeight()
        {
            if (OnRowResize != null) OnRowResize();
        }
    }
}
