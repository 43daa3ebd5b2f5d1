using Xamarin.Forms;

namespace BraneTro.Forms
{
    /// <summary>
    /// Laid over a page, last in its layout: shows a busy indicator, or one popup view over the page, and hides them again.
    /// It stays hidden while it shows neither.
    /// </summary>
    public class LORRIRIANewPopup : ContentView
    {
        private readonly AbsoluteLayout _layout = new AbsoluteLayout();
        private readonly ActivityIndicator _indicator = new ActivityIndicator { Color = Color.White, IsVisible = false };
        private View _popup;

        public LORRIRIANewPopup()
        {
            _layout.Children.Add(new BoxView { Color = Color.FromRgba(0, 0, 0, 0.4) }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            _layout.Children.Add(_indicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Content = _layout;
            IsVisible = false;
        }

        public void ShowIndicator(bool show = true)
        {
            _indicator.IsRunning = show;
            _indicator.IsVisible = show;
            UpdateVisibility();
        }

        public void ShowPopup(View popup)
        {
            ShowPopup(popup, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
        }

        /// <summary>
        /// The bounds are proportional to the page, e.g. (0.5, 0.5, 0.95, 0.95) centres the popup at 95% of its size.
        /// </summary>
        public void ShowPopup(View popup, Rectangle bounds)
        {
            ShowPopup(popup, bounds, AbsoluteLayoutFlags.All);
        }

        /// <summary>
        /// Hides the given popup, or whichever is shown when none is given.
        /// </summary>
        public void HidePopup(View popup = null)
        {
            if (_popup != null && (popup == null || popup == _popup))
            {
                _layout.Children.Remove(_popup);
                _popup = null;
            }
            UpdateVisibility();
        }

        private void ShowPopup(View popup, Rectangle bounds, AbsoluteLayoutFlags flags)
        {
            if (_popup != null)
                _layout.Children.Remove(_popup);
            _popup = popup;
            _layout.Children.Add(popup, bounds, flags);
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            IsVisible = _popup != null || _indicator.IsRunning;
        }
    }
}
