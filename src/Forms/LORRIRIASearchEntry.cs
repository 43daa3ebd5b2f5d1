/*
 * An Entry subclass with an empty constructor and no added behavior.
 */
using Xamarin.Forms;

namespace BraneTro.Forms
{
	public class LORRIRIASearchEntry : Entry
	{
		public LORRIRIASearchEntry()
		{

		}
	}
}
