/*
 * Pairs a view model with either an Image or a CTBPDFView so both can travel as one argument; each
 * constructor sets one of the two view fields and leaves the other null.
 */
namespace BraneTro.ViewModels.Components
{
    #region using

    using BraneTro.Forms;
    using Xamarin.Forms;
    using XLabs.Forms.Mvvm;

    #endregion using

    public class ImageArgsViewModel
    {
        #region Public Constructors

        public ImageArgsViewModel(Image image, ViewModel vm)
        {
            this.image = image;
            this.vm = vm;
        }

        public ImageArgsViewModel(CTBPDFView pdfView, ViewModel vm)
        {
            this.webView = pdfView;
            this.vm = vm;
        }

        #endregion Public Constructors

        #region Public Fields

        public Image image;

        public ViewModel vm;

        public CTBPDFView webView;

        #endregion Public Fields
    }
}
