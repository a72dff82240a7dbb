/*
 * Carries the title, file URI and loading type for a PDF page, all fixed at construction through
 * private setters, plus a settable PageController.
 */
using Com.Evletro.Common.Page;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
    public class PdfPage : EvletroContentPage
    {
        /// <summary>
        /// The three sources a PDF can be loaded from.
        /// </summary>
        public enum PdfLoadingType { Web, Storage, AppPackage }
        public PdfLoadingType LoadingType { get; private set; }
        public string FileUri { get; private set; }
        public string TitleText { get; private set; }

        public PageController PageController { get; set; }

        public PdfPage(string titleText, string fileUri, PdfLoadingType pdfLoadingType)
        {
            if (Device.RuntimePlatform == Device.UWP && Device.RuntimePlatform == Device.Android)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // The same string fills both the page Title and TitleText.
            Title = titleText;
            TitleText = titleText;
            FileUri = fileUri;
            LoadingType = pdfLoadingType;
        }
    }
}
