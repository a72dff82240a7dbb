/*
 * Sets up the native web view behind the message-of-the-day element to use no caches and to render
 * in software, then gives the Forms element an async EvaluateJavascript delegate. The delegate
 * posts the script to the main thread, waits on a thread-pool thread until a reset event is
 * signalled by the JavaScript callback, by a missing control or by an exception, and then returns
 * the result string. The string stays empty when no result arrives.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Webkit;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Droid.CustomViewRenderer;
using Com.Evletro.Companion.Views;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Object = Java.Lang.Object;
using WebView = Xamarin.Forms.WebView;
using LayerType = Android.Views.LayerType;

[assembly: ExportRenderer(typeof(MessageOfTheDayWebView), typeof(AndroidMOTDWebViewRenderer))]
namespace Com.Evletro.Companion.Droid.CustomViewRenderer
{
    public class AndroidMOTDWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Adapts Android's IValueCallback to a .NET Action by converting the Java result to a
        /// string with Convert.ToString.
        /// </summary>
        internal class JavascriptCallback : Java.Lang.Object, IValueCallback
        {
            Action<string> _callback;
            public JavascriptCallback(Action<string> callback)
            {
                _callback = callback;
            }
            public void OnReceiveValue(Object value)
            {
                _callback?.Invoke(Convert.ToString(value));
            }
        }

        public AndroidMOTDWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            if (Control is null) 
            {
                return;
            }

            // The cache is cleared and disabled on every element change, so with NoCache the page
            // content is fetched fresh instead of served from earlier loads.
            Control.ClearCache(true);
            Control.Settings.SetAppCacheEnabled(false);

            Control.Settings.CacheMode = CacheModes.NoCache;

            Control.SetLayerType(LayerType.Software, null);


            if (e.NewElement is MessageOfTheDayWebView messageOfTheDayWebView)
            {
                messageOfTheDayWebView.EvaluateJavascript = async (js) =>
                {
                    // The event is set on each of the three exits below; if any of them missed it,
                    // the WaitOne further down would block indefinitely.
                    ManualResetEvent reset = new(false);
                    string response = string.Empty;

                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        try
                        {
                            if (Control is null)
                            {
                                reset.Set();
                                return;
                            }
                            Control.EvaluateJavascript(js, new JavascriptCallback(r =>
                            {
                                response = r;
                                reset.Set();
                            }));
                        }
                        catch (Exception ex)
                        {
                            EvletroLogger.e(ex);
                            reset.Set();
                        }
                    });

                    // The wait runs on a thread-pool thread so that the caller's thread is not
                    // blocked; the main thread must stay free to run the evaluation and its
                    // callback.
                    await Task.Run(() =>
                    {
                        reset.WaitOne();
                    });

                    // Empty when the control was gone or evaluation threw; otherwise it holds the
                    // string form of the value the callback received.
                    return response;
                };
            }
        }

    }
}
