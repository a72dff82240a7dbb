/*
 * Builds the header of the departure detail screen as a vertical stack. The stack holds a
 * read-only departure row, an optional row for notes and reports, and a row of stop options.
 * Rebuilding happens only at construction, from the Departure or a supplied view model. Size
 * changes of the stack make a MapDetailPage recompute its bottom view. Taps on the notes row open
 * a disruption page, and taps on the stop options are forwarded through OdvOptionViewClicked.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Companion.Efa.Views.Point;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.ViewModels.Departures;
using Xamarin.Forms;
using Com.Evletro.Common.Views;

namespace Com.Evletro.Companion.Efa.Views.Departures
{
    /// <summary>
    /// Content is assigned only at the end of InitContent, so an early constructor return leaves
    /// the view empty.
    /// </summary>
    public class DepartureDetailHeaderView : ContentView
    {
        /// <summary>
        /// Replacing this type requires constructors matching both CreateInstance overloads.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureDetailHeaderView);
        public static DepartureDetailHeaderView CreateInstance(Departure departure)
        {
            return (DepartureDetailHeaderView)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { departure });
        }
        public static DepartureDetailHeaderView CreateInstance(Departure departure, DepartureViewModelSimple departureViewModel)
        {
            return (DepartureDetailHeaderView)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { departure, departureViewModel });
        }

        //Variables
        protected Departure _departure;
        protected StackLayout _headerLayout;
        /// <summary>
        /// Read when the notes row is built, which happens during construction.
        /// </summary>
        protected Color _notesLayoutBackgoundColor = Color.White;
        protected Color _notesTextColor = Color.Black;

        //Events
        public event EventHandler<OdvOptionView.OdvOptionViewType> OdvOptionViewClicked;

        /// <summary>
        /// A null departure leaves the view without content and without any child views.
        /// </summary>
        public DepartureDetailHeaderView(Departure departure)
        {
            if (departure == null)
            {
                return;
            }
            _departure = departure;
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Only the view model is null-checked here; the departure is still read for the notes,
        /// reports and options rows.
        /// </summary>
        public DepartureDetailHeaderView(Departure departure, DepartureViewModelSimple departureViewModel)
        {
            if (departureViewModel == null)
            {
                return;
            }
            _departure = departure;
            InitLayout();
            InitContent(departureViewModel);
        }

        private void InitLayout()
        {
            _headerLayout = new StackLayout()
            {
                BackgroundColor = Color.White,
            };
            // Any change in header height can change how much room a MapDetailPage's bottom view
            // needs.
            _headerLayout.SizeChanged += HeaderLayout_SizeChanged;
            _headerLayout.SetAutomationProperties("DepartureDetailHeaderView.View.HeaderView");
        }

        /// <summary>
        /// Does nothing unless the current page is a MapDetailPage.
        /// </summary>
        private void HeaderLayout_SizeChanged(object sender, EventArgs e)
        {
            if (NavigationManager.Instance.CurrentPage is MapDetailPage)
            {
                ((MapDetailPage)NavigationManager.Instance.CurrentPage).ForceBottomViewHeightRecalculation();
            }
        }

        /// <summary>
        /// Child order is fixed: departure row, then notes and reports row only when present, then
        /// the options row.
        /// </summary>
        protected virtual void InitContent()
        {
            _headerLayout.Children.Add(GetDepartureView());

            if (HasNotesOrReports())
            {
                _headerLayout.Children.Add(GetNotesAndReportsView());
            }
            _headerLayout.Children.Add(GetOdvOptionView());

            this.Content = _headerLayout;
        }

        protected virtual void InitContent(DepartureViewModelSimple departureViewModel)
        {
            _headerLayout.Children.Add(GetDepartureView(departureViewModel));

            if (HasNotesOrReports())
            {
                _headerLayout.Children.Add(GetNotesAndReportsView());
            }
            _headerLayout.Children.Add(GetOdvOptionView());

            this.Content = _headerLayout;
        }

        protected bool HasNotesOrReports()
        {
            if (HasNotes() || HasReports())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Three columns: an auto-sized icon, a text column taking the remaining width, and an
        /// auto-sized counter.
        /// </summary>
        protected virtual Layout GetNotesAndReportsView()
        {
            Grid grid = new Grid()
            {
                Padding = 8,
                BackgroundColor = _notesLayoutBackgoundColor
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Notes take priority over reports for the icon, matching the text chosen in
            // GetNoteAndReportTextView.
            Image notesAndReportImage = new Image()
            {
              HorizontalOptions = LayoutOptions.Start,
              VerticalOptions = LayoutOptions.Center,
              HeightRequest = 20,
              WidthRequest = 20,
              Source = (HasNotes()) ? GetNotifyPriorityImageSource() : ImageHelper.GetImageSource("mobile_community"),
              Margin = EvletroThickness.Thickness(7, 0, 16, 0)
            };

            notesAndReportImage.SetAutomationProperties("DepartureDetailHeaderView.Image.Note");
            grid.Children.Add(notesAndReportImage, 0, 0);

            grid.Children.Add(GetNoteAndReportTextView(), 1, 0);

            grid.Children.Add(GetNoteAndReportCounterView(), 2, 0);

            // The whole row is tappable. The page is pushed with animation only on iOS, and it
            // receives all notes and reports plus the line.
            var tap = new TapGestureRecognizer();
            tap.Tapped += (o, e) => {
                Navigation.PushAsync(new DisruptionLineDetailPage(_departure.Notes, _departure.Line, _departure.Reports, null),
                    Device.RuntimePlatform == Device.iOS);
            };
            grid.GestureRecognizers.Add(tap);
            return grid;
        }

        /// <summary>
        /// Shows only the first note, or the first report when there are no notes.
        /// </summary>
        private View GetNoteAndReportTextView()
        {
            Label noteAndReportText = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = _notesTextColor
            };
            noteAndReportText.SetAutomationProperties("DepartureDetailHeaderView.Label.NoteOrReport");

            if (HasNotes())
            {
                var text = Html.FromHTML(_departure.Notes[0].Header);
                // Headers longer than 120 characters are cut. A 150-character header shows its
                // first 120 characters followed by " ...".
                if (text.Length > 120)
                {
                    text = text.Substring(0, 120) + " ...";
                }
                noteAndReportText.Text = text;
            }
            else if (HasReports())
            {
                noteAndReportText.Text = _departure.Reports[0].ViewDescription;
            }
            noteAndReportText.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            // Screen readers hear the text followed by the double-tap hint.
            noteAndReportText.SetAutomationProperties("", noteAndReportText.Text + ", " + I18n.I18n.Get("Accessibility_DoubleTapToShowNote"));
            return noteAndReportText;
        }

        /// <summary>
        /// Counts notes and reports together. For example, 2 notes and 3 reports give "1/5"; the
        /// first index is fixed at 1.
        /// </summary>
        private View GetNoteAndReportCounterView()
        {
            int numberOfNotesAndReports = 0;
            if (HasNotes())
            {
                numberOfNotesAndReports += _departure.Notes.Count();
            }
            if (HasReports())
            {
                numberOfNotesAndReports += _departure.Reports.Count();
            }

            Label notesAndReportCounter = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Text = "1/" + numberOfNotesAndReports.ToString(),
                TextColor = _notesTextColor,
                Margin = EvletroThickness.Thickness(16, 0, 8, 0)
            };
            notesAndReportCounter.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            notesAndReportCounter.SetAutomationProperties("DepartureDetailHeaderView.Label.NoteAndReportCount", notesAndReportCounter.Text);

            return notesAndReportCounter;
        }

        /// <summary>
        /// From here and To here are always offered; the timetable entry depends on configuration.
        /// </summary>
        protected View GetOdvOptionView()
        {
            List<OdvOptionView.OdvOptionViewType> options = new List<OdvOptionView.OdvOptionViewType>() {
                OdvOptionView.OdvOptionViewType.FromHere,
                OdvOptionView.OdvOptionViewType.ToHere};

            // && binds tighter than ||. Download must be enabled and the line's mode not
            // suppressed, or else an override URL is set. For example, download disabled with an
            // override URL still adds TimeTable.
            if (AppConfig.Instance.TimetableRequest_EnableDownload
                && (AppConfig.Instance.TimetableRequest_SuppressDownloadForMots == null
                || !AppConfig.Instance.TimetableRequest_SuppressDownloadForMots.Contains(_departure.Line.MotTypeOrCode))
                || !string.IsNullOrEmpty(AppConfig.Instance.TimetableOverrideUrl))
            {
                options.Add(OdvOptionView.OdvOptionViewType.TimeTable);
            }

            OdvOptionView odvOptionView = OdvOptionView.CreateInstance(options, _departure.DeparturePoint);
            // Forwards clicks with this header as sender, so subscribers do not need the inner
            // option view.
            odvOptionView.OdvOptionViewClicked += (sender, type) =>
            {
                OdvOptionViewClicked?.Invoke(this, type);
            };
            return odvOptionView;
        }

        /// <summary>
        /// The row is disabled so it does not react to input inside the header.
        /// </summary>
        protected virtual View GetDepartureView()
        {
            DepartureViewModel departureViewModel = DepartureViewModelSimple.CreateInstance(DepartureViewType.DepartureView, _departure);
            DepartureView departureView = DepartureView.CreateInstance();
            departureView.IsEnabled = false;
            departureView.SetAutomationProperties("DepartureDetailHeaderView.View.DepartureOverview");
            departureView.BindingContext = departureViewModel;
            return departureView;
        }

        protected virtual View GetDepartureView(DepartureViewModelSimple dvm)
        {
            DepartureView departureView = DepartureView.CreateInstance();
            departureView.IsEnabled = false;
            departureView.SetAutomationProperties("DepartureDetailHeaderView.View.DepartureOverview");
            departureView.BindingContext = dvm;
            return departureView;
        }

        /// <summary>
        /// With no notes it returns a source built from an empty string instead of an icon.
        /// </summary>
        protected ImageSource GetNotifyPriorityImageSource()
        {
            if (_departure == null || _departure.Notes == null || _departure.Notes.Count == 0)
            {
                return "";
            }

            // Falls back to the generic "notify" icon when the priority icon derived from the
            // notes is not available.
            String image = Note.GetNoteIndicatorIconPath(_departure.Notes);
            if (ImageHelper.IconExists(image))
            {
                return ImageHelper.GetImageSource(image);
            }
            return ImageHelper.GetImageSource("notify");
        }

        /// <summary>
        /// A null list and an empty list both count as having no reports; HasNotes treats notes the
        /// same way.
        /// </summary>
        private bool HasReports()
        {
            if (_departure.Reports != null && _departure.Reports.Count > 0)
            {
                return true;
            }
            return false;
        }

        private bool HasNotes()
        {
            if (_departure.Notes != null && _departure.Notes.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
