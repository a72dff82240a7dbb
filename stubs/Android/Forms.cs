// Stand-in for Xamarin.Forms.Platform.Android (Android build of Xamarin.Forms 5): Forms.Init installs
// the platform services, system resources and device info Xamarin.Forms needs to run headless and
// registers the exported renderers; FormsAppCompatActivity hosts the Forms Application and passes the
// activity's lifecycle on to it; the renderer bases pair an element with a native view kept in step
// with its main properties. Nothing is drawn: the Forms page tree is the screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
	/// <summary>
	/// Lets Xamarin.Forms run on Android without drawing anything. Init records the activity as the
	/// context on every call, and on the first call only it installs platform services, device info
	/// and system resources and registers the renderers exported with ExportRendererAttribute.
	/// FormsAppCompatActivity turns the activity's start, stop, resume and pause into the
	/// application's start, sleep and resume and the front page's appearing and disappearing.
	/// Platform.CreateRendererWithContext builds a renderer and calls SetElement, which hooks the
	/// element's PropertyChanged so that subclasses copy its text, toggle state, URL or image into
	/// a child native view added by SetNativeControl.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class Forms
	{
		static bool initialized;

		[Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
		public static Context Context { get; internal set; }
		public static bool IsInitialized => initialized;

		public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

		/// <summary>Makes the activity the Forms context; the first call installs the platform.</summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (initialized)
				return;
			initialized = true;
			Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
			Device.Info = new Platform.Android.AndroidDeviceInfo(activity);
			// The idiom is always Phone in this stub, whereas Xamarin.Forms on Android picks
			// Tablet when the smallest screen width is at least 600 dp.
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	class AndroidPlatformServices : IPlatformServices
	{
		static readonly HttpClient client = new HttpClient();

		/// <summary>
		/// This is true only on a thread with no looper. Xamarin.Forms compares the current thread
		/// with the main looper's thread instead, so here a background thread that has its own
		/// looper counts as the main thread.
		/// </summary>
		public bool IsInvokeRequired => Looper.MyLooper() == null;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// The theme is fixed to Light in this stub, whereas Xamarin.Forms on Android reads the
		/// night mode from the configuration's UI mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => Looper.MainLooper.Post(() => { if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose(); }), null, interval, Timeout.InfiniteTimeSpan);
		}

		public Ticker CreateTicker() => new LooperTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
		public string GetHash(string input) => Hex(SHA1.HashData(Encoding.UTF8.GetBytes(input)));
		public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));
		static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));

		/// <summary>Android's text appearances in sp: Micro 10, Small 14, Medium 18, Large 22.</summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 18, NamedSize.Large => 22,
			NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
			_ => targetElementType == typeof(Entry) || targetElementType == typeof(Editor) ? 18 : 14,
		};

		/// <summary>
		/// Every name gives Color.Default in this stub, whereas Xamarin.Forms on Android resolves
		/// the platform's named colors from Android color resources.
		/// </summary>
		public Color GetNamedColor(string name) => Color.Default;
		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await client.GetStreamAsync(uri, cancellationToken);
		public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore(System.IO.Path.Combine(ContextImpl.Instance.DataDir, "files"));
		public void OpenUriAction(Uri uri) => ContextImpl.Instance.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(ActivityFlags.NewTask));
		public void QuitApplication() => (Forms.Context as Activity)?.FinishAffinity();

		/// <summary>Text is measured as one line per line break, each glyph half the font size wide,
		/// wrapped at the width (an entry's EditText keeps one line and scrolls); anything else asks for
		/// 40 by 40.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var (text, size) = view switch
			{
				Label l => (l.Text ?? l.FormattedText?.ToString(), l.FontSize),
				Button b => (b.Text, b.FontSize),
				Entry e => (e.Text ?? e.Placeholder ?? " ", e.FontSize),
				Editor e => (e.Text ?? " ", e.FontSize),
				_ => (null, 0.0),
			};
			if (text == null)
				return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
			var lines = text.Split('\n');
			var width = Math.Min(lines.Max(l => l.Length) * size * 0.5, widthConstraint);
			var wraps = view is Entry ? 1 : lines.Sum(l => Math.Max(1, Math.Ceiling(l.Length * size * 0.5 / Math.Max(1, widthConstraint))));
			return new SizeRequest(new Size(width, wraps * size * 1.2));
		}

		sealed class LooperTicker : Ticker
		{
			Timer timer;
			protected override void EnableTimer() => timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);
			protected override void DisableTimer() { timer?.Dispose(); timer = null; }
		}

		sealed class AppStore : IIsolatedStorageFile
		{
			readonly string root;
			public AppStore(string root) { this.root = root; Directory.CreateDirectory(root); }
			string P(string path) => System.IO.Path.Combine(root, path);
			public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(P(path), mode, access));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(P(path), mode, access, share));
		}
	}

	class AndroidDeviceInfo : DeviceInfo
	{
		readonly Context context;
		/// <summary>
		/// The orientation stays Portrait in this stub, whereas Xamarin.Forms updates it when the
		/// device configuration changes.
		/// </summary>
		public AndroidDeviceInfo(Context context) { this.context = context; CurrentOrientation = DeviceOrientation.Portrait; }
		public override Size PixelScreenSize => new Size(context.Resources.DisplayMetrics.WidthPixels, context.Resources.DisplayMetrics.HeightPixels);
		public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
		public override double ScalingFactor => context.Resources.DisplayMetrics.Density;
	}

	class ResourcesProvider : ISystemResourcesProvider
	{
		/// <summary>
		/// This gives an empty dictionary in this stub, so the built-in text styles such as
		/// BodyStyle and TitleStyle that Xamarin.Forms supplies on Android are absent.
		/// </summary>
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		Application application;
		bool started, sleeping, paused;

		public static int ToolbarResource { get; set; }
		public static int TabLayoutResource { get; set; }

		/// <summary>The Forms application of this activity; its main page is what the screen shows.</summary>
		protected void LoadApplication(Application application)
		{
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			Xamarin.Forms.Application.Current = application;
		}

		protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

		protected override void OnStart()
		{
			base.OnStart();
			if (application != null && !started)
			{
				started = true;
				application.SendStart();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (application != null && sleeping)
			{
				sleeping = false;
				application.SendResume();
			}
			// As Xamarin.Forms' Android platform does by default: the page in front disappears on pause and appears on resume.
			if (paused && PlatformConfiguration.AndroidSpecific.AppCompat.Application.GetSendAppearingEventOnResume(application))
				FrontPage()?.SendAppearing();
			paused = false;
		}

		protected override void OnPause()
		{
			base.OnPause();
			paused = application != null;
			if (paused && PlatformConfiguration.AndroidSpecific.AppCompat.Application.GetSendDisappearingEventOnPause(application))
				FrontPage()?.SendDisappearing();
		}

		/// <summary>The page in front: the top modal page, else the main page, through a flyout page's detail.</summary>
		Page FrontPage()
		{
			var page = application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;
			while (page is FlyoutPage flyout)
				page = flyout.Detail;
			return page;
		}

		protected override void OnStop()
		{
			base.OnStop();
			if (application != null && started && !sleeping)
			{
				sleeping = true;
				application.SendSleep();
			}
		}

		protected override void OnDestroy() => base.OnDestroy();
		protected override void OnNewIntent(Intent intent) => base.OnNewIntent(intent);
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) => base.OnActivityResult(requestCode, resultCode, data);

		/// <summary>The page in front (the top modal page, else the main page) handles the back button
		/// first (a pop, a closed menu); else the activity ends.</summary>
		public override void OnBackPressed()
		{
			var front = application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application?.MainPage;
			if (front?.SendBackButtonPressed() == true)
				return;
			base.OnBackPressed();
		}
	}

	public interface IVisualElementRenderer : IRegisterable, IDisposable
	{
		VisualElement Element { get; }
		AView View { get; }
		void SetElement(VisualElement element);
	}

	public static class Platform
	{
		/// <summary>The renderer exported for the element's type (or its nearest base), else a plain one.</summary>
		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
			renderer.SetElement(element);
			return renderer;
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; private set; }
		public TElement NewElement { get; private set; }
	}

	public class FormsViewGroup : AViewGroup
	{
		public FormsViewGroup(Context context) : base(context) { }
	}

	public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context) { }
		[Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
		protected VisualElementRenderer() : base(Forms.Context) { }

		public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		AView IVisualElementRenderer.View => this;
		protected bool AutoPackage { get; set; } = true;

		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			if (element != null) element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
		protected override void OnLayout(bool changed, int l, int t, int r, int b) => base.OnLayout(changed, l, t, r, b);
		public override void Draw(Canvas canvas) => base.Draw(canvas);
		public override bool DispatchTouchEvent(global::Android.Views.MotionEvent e) => base.DispatchTouchEvent(e);
		public override bool OnTouchEvent(global::Android.Views.MotionEvent e) => base.OnTouchEvent(e);

		protected override void Dispose(bool disposing)
		{
			if (disposing && Element != null)
				Element.PropertyChanged -= OnElementPropertyChanged;
			base.Dispose(disposing);
		}
	}

	class DefaultRenderer : VisualElementRenderer<VisualElement>
	{
		public DefaultRenderer(Context context) : base(context) { }
	}

	public class PageRenderer : VisualElementRenderer<Page>
	{
		public PageRenderer(Context context) : base(context) { }
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context) { }
		[Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
		protected ViewRenderer() { }

		public TNativeView Control { get; private set; }

		protected virtual TNativeView CreateNativeControl() => default;

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null) RemoveView(Control);
			Control = control;
			if (control != null) AddView(control);
		}
	}

	public abstract class ViewRenderer : ViewRenderer<View, AView>
	{
		protected ViewRenderer(Context context) : base(context) { }
		[Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
		protected ViewRenderer() { }
	}

	/// <summary>A renderer whose native view shows one element's text, kept in step with it.</summary>
	public abstract class TextRenderer<TView, TNativeView> : ViewRenderer<TView, TNativeView> where TView : View where TNativeView : TextView
	{
		protected TextRenderer(Context context) : base(context) { }
		protected TextRenderer() { }
		protected abstract string ElementText { get; }
		protected abstract TNativeView NewControl();

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null) return;
			if (Control == null) SetNativeControl(NewControl());
			Control.Text = ElementText;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (Control != null && e.PropertyName == "Text") Control.Text = ElementText;
		}
	}

	public class LabelRenderer : TextRenderer<Label, TextView>
	{
		public LabelRenderer(Context context) : base(context) { }
		[Obsolete("This constructor is obsolete as of version 2.5. Please use LabelRenderer(Context) instead.")]
		public LabelRenderer() { }
		protected override string ElementText => Element.Text;
		protected override TextView NewControl() => new TextView(Context);
	}

	public class FormsEditText : EditText
	{
		public FormsEditText(Context context) : base(context) { }
	}

	public abstract class EntryRendererBase<TControl> : TextRenderer<Entry, TControl> where TControl : FormsEditText
	{
		protected EntryRendererBase(Context context) : base(context) { }
		protected override string ElementText => Element.Text;
	}

	public class EntryRenderer : EntryRendererBase<FormsEditText>
	{
		public EntryRenderer(Context context) : base(context) { }
		protected override FormsEditText NewControl() => new FormsEditText(Context);
	}

	public abstract class EditorRendererBase<TControl> : TextRenderer<Editor, TControl> where TControl : FormsEditText
	{
		protected EditorRendererBase(Context context) : base(context) { }
		protected override string ElementText => Element.Text;
	}

	public class EditorRenderer : EditorRendererBase<FormsEditText>
	{
		public EditorRenderer(Context context) : base(context) { }
		protected override FormsEditText NewControl() => new FormsEditText(Context);
	}

	public class ButtonRenderer : TextRenderer<Button, global::Android.Widget.Button>
	{
		public ButtonRenderer(Context context) : base(context) { }
		protected override string ElementText => Element.Text;
		protected override global::Android.Widget.Button NewControl() => new global::Android.Widget.Button(Context);
	}

	public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
	{
		public SwitchRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null) return;
			if (Control == null) SetNativeControl(new global::Android.Widget.Switch(Context));
			Control.Checked = e.NewElement.IsToggled;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (Control != null && e.PropertyName == Switch.IsToggledProperty.PropertyName) Control.Checked = Element.IsToggled;
		}
	}

	public class ActivityIndicatorRenderer : ViewRenderer<ActivityIndicator, global::Android.Widget.ProgressBar>
	{
		public ActivityIndicatorRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<ActivityIndicator> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null && Control == null)
			{
				SetNativeControl(CreateNativeControl() ?? new global::Android.Widget.ProgressBar(Context));
				Control.Indeterminate = true;
			}
		}
	}

	public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
	{
		public ListViewRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.ListView(Context));
		}
	}

	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		public WebViewRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null) return;
			if (Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
			if (e.NewElement.Source is UrlWebViewSource url) Control.LoadUrl(url.Url);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (Control != null && e.PropertyName == WebView.SourceProperty.PropertyName && Element.Source is UrlWebViewSource url) Control.LoadUrl(url.Url);
		}
	}

	public class ImageRenderer : ViewRenderer<Image, ImageView>
	{
		public ImageRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null) return;
			if (Control == null) SetNativeControl(new ImageView(Context));
			_ = TryUpdateBitmap(e.OldElement);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Image.SourceProperty.PropertyName) _ = TryUpdateBitmap();
		}

		/// <summary>Loads the element's source through the handler for its kind of source.</summary>
		protected virtual async Task TryUpdateBitmap(Image previous = null)
		{
			IImageSourceHandler handler = Element?.Source switch
			{
				FileImageSource _ => new FileImageSourceHandler(),
				StreamImageSource _ => new StreamImagesourceHandler(),
				UriImageSource _ => new ImageLoaderSourceHandler(),
				_ => null,
			};
			var bitmap = handler == null ? null : await handler.LoadImageAsync(Element.Source, Context);
			Control?.SetImageBitmap(bitmap);
		}
	}

	public interface IImageSourceHandler : IRegisterable
	{
		Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
	}

	/// <summary>A file path, or a drawable resource of that name shipped as an image.</summary>
	public sealed class FileImageSourceHandler : IImageSourceHandler
	{
		public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
		{
			var file = (imagesource as FileImageSource)?.File;
			return Task.FromResult(file != null && File.Exists(file) ? BitmapFactory.DecodeStream(File.OpenRead(file)) : null);
		}
	}

	public sealed class StreamImagesourceHandler : IImageSourceHandler
	{
		public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
		{
			if (!(imagesource is StreamImageSource source) || source.Stream == null) return null;
			using var stream = await source.Stream(cancelationToken);
			return stream == null ? null : BitmapFactory.DecodeStream(stream);
		}
	}

	public sealed class ImageLoaderSourceHandler : IImageSourceHandler
	{
		static readonly HttpClient client = new HttpClient();

		public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
		{
			if (!(imagesource is UriImageSource source) || source.Uri == null) return null;
			try
			{
				using var stream = await client.GetStreamAsync(source.Uri, cancelationToken);
				return BitmapFactory.DecodeStream(stream);
			}
			catch (HttpRequestException) { return null; }
		}
	}

	public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView> { }

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color self)
			=> self.IsDefault ? global::Android.Graphics.Color.Black
				: new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
	}

	public static class FontExtensions
	{
		/// <summary>The font's size in sp (14 when the font has none).</summary>
		public static float ToScaledPixel(this Font self) => self.IsDefault || self.FontSize <= 0 ? 14 : (float)self.FontSize;
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	public abstract class ViewRenderer<TView, TControl> : Xamarin.Forms.Platform.Android.ViewRenderer<TView, TControl> where TView : View where TControl : AView
	{
		protected ViewRenderer(Context context) : base(context) { }
	}

	public class FlyoutPageRenderer : VisualElementRenderer<Page>
	{
		public FlyoutPageRenderer() { }
	}

	public class MasterDetailPageRenderer : FlyoutPageRenderer
	{
		public MasterDetailPageRenderer() { }
	}
}
