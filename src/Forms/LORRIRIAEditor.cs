/*
 * An Editor with plain border color and width properties, defaulting to a 1-wide black border and
 * font size 17.
 */
using Xamarin.Forms;

namespace BraneTro.Forms
{
	public class LORRIRIAEditor : Editor
	{
		public Color BorderColor {get;set;}
		public double BorderWidth { get; set; }

		public LORRIRIAEditor()
		{
            this.BorderWidth = 1;
            this.FontSize = 17;
            this.BorderColor = Color.Black;
		}
	}
}
