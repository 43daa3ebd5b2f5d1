// Stand-in for the XLabs.Forms.Controls package: an Entry with the extra properties the app's XAML sets.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(ExtendedEntry), true);

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }

        /// <summary>The XLabs name for the placeholder's colour.</summary>
        public Color PlaceholderTextColor
        {
            get { return PlaceholderColor; }
            set { PlaceholderColor = value; }
        }
    }
}
