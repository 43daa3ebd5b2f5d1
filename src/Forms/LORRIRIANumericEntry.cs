using Xamarin.Forms;

namespace BraneTro.Forms
{
    /// <summary>
    /// An Entry for numbers.
    /// </summary>
    public class LORRIRIANumericEntry : Entry
    {
        public LORRIRIANumericEntry()
        {
            Keyboard = Keyboard.Numeric;
        }
    }
}
