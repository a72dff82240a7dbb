/*
 * Builds a page that lists bundled licence texts as collapsible entries. The constructor fills the
 * list of licence names, then Init sets the localized title, LoadContent reads each matching
 * embedded text resource into name and text pairs, and InitLayout turns those pairs into framed
 * views inside a scroll view. LoadContent must run before InitLayout, because the layout is built
 * only from the pairs already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using System.Reflection;
using System.IO;

namespace Com.Evletro.Companion.Template.Page
{
    public class LicencePage : EvletroContentPage
    {

        private StackLayout _rootLayout;
        /// <summary>
        /// Base names of the licence resources, without the .txt suffix; each name is matched
        /// against embedded resource names and also forms the title key.
        /// </summary>
        private List<string> _filenames = new List<string>();
        /// <summary>
        /// One name and full text pair per matching resource, in load order; InitLayout makes one
        /// entry for each pair.
        /// </summary>
        private List<(string, string)> _licenceTexts = new List<(string, string)>();

        public LicencePage()
        {
            // Any name added here also needs a matching .txt resource and a LicenceTitle_ key.
            _filenames.Add("GeoAPI_License");
            Init();
        }

        private void Init()
        {
            Title = I18n.Get("Title_LicencePage", null);
            LoadContent();
            InitLayout();
        }

        private void LoadContent()
        {
            var assembly = typeof(LicencePage).GetTypeInfo().Assembly;
            foreach (var file in _filenames)
            {
                EvletroLogger.i("Loading: " + file + ".txt");
                // Matching uses Contains, so any namespace prefix on the manifest name is ignored;
                // if several resources contain the name, each one adds its own pair and its own
                // entry on the page.
                foreach (var res in assembly.GetManifestResourceNames())
                {
                    // A failure on one resource is logged and the loop goes on, so the page still
                    // opens with whatever did load.
                    try
                    {
                        if (res.Contains(file + ".txt"))
                        {
                            var stream = assembly.GetManifestResourceStream(res);
                            // A null stream adds no pair, so that licence is left off the page.
                            if(stream != null) 
                            {
                                var text = "";
                                using (var reader = new StreamReader(stream))
                                {
                                    text = reader.ReadToEnd();
                                }
                                _licenceTexts.Add((file, text));
                            }

                          
                        } 
                        else
                        {
                            EvletroLogger.i("Loading " + file + ".txt not found!");
                        }


                    }
                    catch (Exception)
                    {
                        EvletroLogger.i("Loading " + file + ".txt failed!");
                    }
                }
            }
        }


        #region LAYOUT
        /// <summary>
        /// Initializes main layout
        /// </summary>
        public virtual void InitLayout()
        {
            // root content - all content is contained in a scroll view

            _rootLayout = new StackLayout { Margin = 10 };

            foreach (var txt in _licenceTexts)
            {
                _rootLayout.Children.Add(GetLicenceEntryView(txt));

            }

            // The grid holds the scroll view as the page's only content.
            var layouRootGrid = new Grid();
            var scrollView = new ScrollView();
            scrollView.Content = _rootLayout;

            layouRootGrid.Children.Add(scrollView);

            Content = layouRootGrid;

        }

        private View GetLicenceEntryView((string, string) entry)
        {
            Frame outlineFrame = new Frame
            {
                BorderColor = Color.Gray,
                Margin = new Thickness(0, 0, 0, 10)
            };


            // Two auto-height rows next to a star column and an auto column: the title takes the
            // free width of row one beside the arrow, and the text sits below the title.
            var stackLayout = new Grid
            {

            };

            stackLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            stackLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            stackLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });
            stackLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });


            // The title key is built from the name, for example GeoAPI_License gives
            // LicenceTitle_GeoAPI_License.
            var title = new Label
            {
                Text = I18n.Get("LicenceTitle_" + entry.Item1, null),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style

            };

            // The text starts hidden, so every entry first shows collapsed.
            var text = new Label
            {
                Text = entry.Item2,
                Margin = new Thickness(10, 5, 10, 0),
                IsVisible = false
            };

            var arrow = new Image
            {
                Source = ImageHelper.GetImageSource("arrow_down", true),
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,

            };

            var tap = new TapGestureRecognizer();
            // Each tap flips the text's visibility and switches the arrow to match: up while
            // expanded, down while collapsed.
            tap.Tapped += (s, e) =>
            {
                text.IsVisible = !text.IsVisible;
                if (text.IsVisible)
                {
                    arrow.Source = ImageHelper.GetImageSource("arrow_up", true);
                }
                else
                {
                    arrow.Source = ImageHelper.GetImageSource("arrow_down", true);
                }
            };


            stackLayout.Children.Add(title, 0, 0);
            stackLayout.Children.Add(arrow, 1, 0);
            stackLayout.Children.Add(text, 0, 1);
            // The recognizer is attached to the whole grid, so a tap on the title, the arrow or
            // the shown text toggles the entry.
            stackLayout.GestureRecognizers.Add(tap);

            outlineFrame.Content = stackLayout;
            return outlineFrame;
        }

        #endregion
    }
}
