/*
 * Holds a recipe's details for display. Setting MediaId starts an image download, and its result
 * lands in Image later. Hints and Methods arrive URL-encoded, are decoded on set, and are exposed
 * again as HTML pages wrapped in a fixed style. DifficultyLevel calls an optional callback so a
 * view can redraw its rating.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using BraneTro.Repositories;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace BraneTro.ViewModels
{
    public class RecipeDetailViewModel : ViewModel
    {
        protected ImageSource _image;
        protected int _mediaId;
        protected string _name;
        protected string _description;
        protected DateTime _date;
        protected Double _difficultyLevel;
        protected string _hints;
        protected string _methods;

        /// <summary>
        /// Set by the view and called after every DifficultyLevel assignment; when it is null,
        /// nothing is called.
        /// </summary>
        public Action UpdateDifficultyRating;

        public int MediaId
        {
            get { return _mediaId; }
            set 
            {
                _mediaId = value;
                // GetImage is async void, so this setter returns before the image arrives, and
                // Image is assigned later when the download finishes.
                GetImage(value);
            }
        }

        public ImageSource Image
        {
            get { return _image; }
            set { this.SetProperty (ref _image, value); }
        }

        public string RecipeName
        {
            get { return _name; }
            set { this.SetProperty (ref _name, value); }
        }

        public string Description
        {
            get { return _description; }
            set { this.SetProperty (ref _description, value); }
        }

        public DateTime Date
        {
            get { return _date; }
            set { this.SetProperty (ref _date, value); }
        }

        public double DifficultyLevel
        {
            get { return _difficultyLevel; }
            set
            {
                this.SetProperty(ref _difficultyLevel, value);

                if (UpdateDifficultyRating != null)
                {
                    UpdateDifficultyRating();
                }
            }
        }

        public string Hints
        {
            get { return _hints; }
            set
            {
                // The decoded text is stored and the notice is raised under HintsSource, so the
                // bound web view rebuilds its page. For example, a%20b is stored as "a b".
                this.SetProperty(ref _hints, WebUtility.UrlDecode(value), "HintsSource");
            }
        }

        public HtmlWebViewSource HintsSource
        {
            // A new page is built on every read from the current decoded text.
            get { return new HtmlWebViewSource { Html = AppendStyle(Hints) }; }
        }

        public string Methods
        {
            get { return _methods; }
            set
            {
                this.SetProperty(ref _methods, WebUtility.UrlDecode(value), "MethodsSource");
            }
        }

        public HtmlWebViewSource MethodsSource
        {
            get { return new HtmlWebViewSource { Html = AppendStyle(Methods) }; }
        }

        public RecipeDetailViewModel()
        {

        }

        protected void Reset()
        {
            
        }

        protected string AppendStyle(string html)
        {
			string font = "Helvetica Neue";
			string fontSize = "17";
			// Wraps the fragment in a page whose style forces one font and size on common tags. It
			// then removes every FONT open or close tag, ignoring case, so inline font tags cannot
			// override that style: <font size=2>x</font> becomes x.
			return Regex.Replace("<html><head><style>body { padding: 0; margin: 0; }html,p,span,div,li,a { font-family: '" + font +"' !important; font-size: " + fontSize + " !important; }</style></head><body>" + html + "</body></html>", @"(\</?FONT(.*?)/?\>)", string.Empty, RegexOptions.IgnoreCase);
        }

        protected async void GetImage(int mediaId)
        {
            try
            {
				Toaster.Log("Stream point 6");
                // A null stream leaves bytes empty, so the image factory then yields an empty
                // stream.
                var source = await MediaRepository.GetImageAsStream(mediaId);
				Toaster.Log("Stream point 7");
                var bytes = new MemoryStream();
                source?.CopyTo(bytes);
                // The factory hands a new stream over the same bytes on every call.
                Image = ImageSource.FromStream(() => new MemoryStream(bytes.ToArray()));
               
            }
			catch (Exception e)
			{
                // Any failure is reported by email, and Image keeps its previous value.
                SendEmailRepository.SendError(ErrorReport.Recipe_Image, "Recipe Image Stream exception: " + e, "GetImage");
			}
        }
    }
}
