/*
 * Builds a scrollable vertical list of the map items under a tap, in three groups: veloc entries
 * first, then ODV entries, then mobile community entries. Each row has a thin separator after it.
 * Tapping a row raises the event for its kind, passing the layer taken from the input list. The
 * constructor stores the three lists and builds the content once. If all three lists are null it
 * returns early and Content is never set, while a single null list is simply skipped.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Point;
using Com.Evletro.Companion.ViewModels.Point;
using Com.Evletro.Common.Util;
using Evletro.Companion.Efa.Views.Point;
using Evletro.Companion.ViewModels.Point;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.SelectViews
{
    //Diese View wird aufgerufen wenn ein ODV, VELOC oder MobileCommunity auf der Map getappt wird 
    //um die Items in der Liste zu selectieren
    public class MapItemSelectView : ScrollView
    {
        /// <summary>
        /// The single container that every row and separator is appended to; it becomes the
        /// ScrollView's Content once all rows are added.
        /// </summary>
        private StackLayout _content = new StackLayout();
        private List<EvletroSkiaOdvLayer> _odvs;
        private List<VelocSkiaImageLayer> _velocs;
        private List<EvletroSkiaMobileCommunityLayer> _mcs;

        /// <summary>
        /// Each event is raised with this view as sender and the exact layer object from the list
        /// given to the constructor.
        /// </summary>
        public event EventHandler<EvletroSkiaOdvLayer> OnOdvSelected;
        public event EventHandler<VelocSkiaImageLayer> OnVelocSelected;
        public event EventHandler<EvletroSkiaMobileCommunityLayer> OnMcSelected;

        public MapItemSelectView(List<EvletroSkiaOdvLayer> odvs, List<VelocSkiaImageLayer> velocs, List<EvletroSkiaMobileCommunityLayer> mcs, Command closeCommand)
        {
            // Returns early only when all three lists are null; if any one is non-null, the Add
            // methods skip the null ones on their own.
            if ((null == odvs) && (null == velocs) && (null == mcs))
            {
                return;
            }
            _velocs = velocs;
            _odvs = odvs;
            _mcs = mcs;
            InitContent();
        }

        private void InitContent()
        {
            // The call order fixes the display order: velocs, then ODVs, then mobile communities.
            AddVelocs();
            AddOdvs();
            AddMcs();
            Content = _content;
        }

        private void AddVelocs()
        {
            if (null ==_velocs)
            {
                return;
            }
            foreach (var currentVelocLayer in _velocs)
            {
                var velocView = VelocView.CreateInstance();
                var tapGestureRecognizer = new TapGestureRecognizer();
                // The lambda captures the per-iteration foreach variable, so each row reports its
                // own layer rather than the last one in the list.
                tapGestureRecognizer.Tapped += (s, e) => OnVelocSelected?.Invoke(this, currentVelocLayer);
                velocView.GestureRecognizers.Add(tapGestureRecognizer);
                var velocVm = VelocViewModel.CreateInstance(currentVelocLayer.Veloc);
                velocView.BindingContext = velocVm;
                _content.Children.Add(velocView);
                // A separator follows every row, including the last, so a non-empty list always
                // ends with a separator.
                _content.Children.Add(GetHorizontalSeparator());
            }
        }

        private void AddOdvs()
        {
            if (null == _odvs)
            {
                return;
            }
            foreach (var currentOdvLayer in _odvs)
            {

                var odvView = OdvView.CreateInstance();
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) => OnOdvSelected?.Invoke(this, currentOdvLayer);
                odvView.GestureRecognizers.Add(tapGestureRecognizer);
                var odvVm = OdvViewModel.CreateInstance();
                odvVm.Odv = currentOdvLayer.Odv;
                // The view model's own separator is switched off because this view adds BoxView
                // separators between rows.
                odvVm.ShowHorizontalSeparator = false;
                odvVm.IsInBottomView = true;
                // If setting the binding context throws, the error is logged and the row is still
                // added to the list.
                try
                {
                    odvView.BindingContext = odvVm;
                }catch(Exception e)
                {
                    EvletroLogger.e(e);
                }
                _content.Children.Add(odvView);
                _content.Children.Add(GetHorizontalSeparator());
            }
        }

        private void AddMcs()
        {
            if (null == _mcs)
            {
                return;
            }
            foreach (var currentMcLayer in _mcs)
            {

                var mcView = MobileCommunityView.CreateInstance();
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) => OnMcSelected?.Invoke(this, currentMcLayer);
                mcView.GestureRecognizers.Add(tapGestureRecognizer);
                // The view model is built from the layer's Report.
                var mcVm = MobileCommunityViewModel.CreateInstance(currentMcLayer.Report);
                mcView.BindingContext = mcVm;
                _content.Children.Add(mcView);
                _content.Children.Add(GetHorizontalSeparator());
            }
        }

        private View GetHorizontalSeparator()
        {
            var separator = new BoxView()
            {
                HeightRequest = 1,
                Color = Color.Gray,
                Opacity = 0.2,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0),
            };
            return separator;
        }
    }
}
