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
        /// Asks the list to lay this row out again at its new Height, and whoever subscribed to
        /// recompute it.
        /// </summary>
        protected void UpdateRowHeight()
        {
            ForceUpdateSize();
            if (OnRowResize != null) OnRowResize();
        }
    }
}
