/*
 * Opens a PDF for a PdfPage in an external viewer and then leaves the page, showing nothing
 * itself. OnElementChanged sets the page title, then either downloads FileUri into the public
 * Downloads folder or resolves a stored file's absolute path through the IFile dependency service.
 * Both paths build a view intent with a FileProvider content URI and start it. They show a toast
 * if no viewer can take it and pop the page without animation.
 */
using System;
using System.Net;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Companion.Template.Page;
using Java.IO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace Com.Evletro.Companion.Droid.CustomPageRenderer
{
	public class AndroidPdfPageRenderer : PageRenderer
	{
		private Activity _activity;
		private LinearLayout _rootView;
		private PdfPage _rootPage;

		public AndroidPdfPageRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
		{
			base.OnElementChanged(e);

			_rootPage = (PdfPage) Element;

			_activity = Context as FragmentActivity;

			_rootView = (LinearLayout) _activity.LayoutInflater.Inflate(Resource.Layout.fragment_networkplandetails, this, false);

			// Must come before the download, because the downloaded file is named after Title,
			// e.g. a title of "Plan" gives Downloads/Plan.pdf.
			_rootPage.Title = _rootPage.TitleText;

			if (_rootPage.FileUri != null && _rootPage.LoadingType == PdfPage.PdfLoadingType.Web)
			{
				DownloadPdfFromUrl(_rootPage.FileUri);
			}
			else if (_rootPage.FileUri != null && _rootPage.LoadingType == PdfPage.PdfLoadingType.Storage)
			{
				IFile evletroFileClass = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
				OpenFile(evletroFileClass.GetAbsoluteFilePath(_rootPage.FileUri));
			}
		}

		/// <summary>
		/// As an async void method it lets OnElementChanged return at once; the page is popped only
		/// after the download has finished or failed.
		/// </summary>
		private async void DownloadPdfFromUrl(string pdfUrl)
		{
			WebClient webClient = new WebClient();
			string path = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path, _rootPage.Title + ".pdf");
			string applicationPackageName = Android.App.Application.Context.PackageName;

			try
			{
				// Awaited download: the rest of this method waits until the whole file is on disk, and a
				// failed download throws WebException before any viewer is started.
				await webClient.DownloadFileTaskAsync(pdfUrl, path);
				string pdfType = "application/pdf";

				File file = new File(path);
				file.SetReadable(true);

				Intent intent = new Intent(Intent.ActionView);
				// The authority is the package name plus ".fileprovider" and has to match a
				// provider declared in the manifest; the read-grant flag lets the viewer open this
				// content URI.
				Uri pdfUri = FileProvider.GetUriForFile(Context, applicationPackageName + ".fileprovider", file);
				intent.SetDataAndType(pdfUri, pdfType);
				intent.SetFlags(ActivityFlags.GrantReadUriPermission);

				try
				{
					Forms.Context.StartActivity(intent);
				}
				catch (Exception e)
				{
					Toast.MakeText(Forms.Context, I18n.Get("PdfReader_No_PdfReader_Available"), ToastLength.Short).Show();
				}
			}
			catch (WebException ex)
			{
				// Only a 404 response gets a message; any other web failure still closes the page,
				// without a toast.
				if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null && (int) ((HttpWebResponse) ex.Response).StatusCode == 404)
				{
					Toast.MakeText(Forms.Context, I18n.Get("Error_Http4xx_Description"), ToastLength.Long).Show();
				}
			}

			_rootPage.Navigation.PopAsync(animated: false);
		}

		public void OpenFile(string pdfPath)
		{
			string pdfType = "application/pdf";
			File file = new File(pdfPath);
			string applicationPackageName = _activity.PackageName + ".fileprovider";

			Intent intent = new Intent(Intent.ActionView);
			Uri pdfUri = FileProvider.GetUriForFile(Context, applicationPackageName, file);
			intent.SetDataAndType(pdfUri, pdfType);
			intent.SetFlags(ActivityFlags.GrantReadUriPermission);

			try
			{
				Forms.Context.StartActivity(intent);
			}
			catch (Exception e)
			{
				Toast.MakeText(Forms.Context, I18n.Get("PdfReader_No_PdfReader_Available"), ToastLength.Short).Show();
			}

			_rootPage.Navigation.PopAsync(animated: false);
		}
	}
}
