/*
 * Fills a bottom panel with either a point's attributes or a plain list of strings, stacked in a
 * padded StackLayout. The Odv constructor walks the attribute keys configured in AppConfig. For
 * each key the point has, it adds a one-row grid holding an optional localized key label and a
 * value shown as a hyperlink, phone or plain label. The list constructor adds one value label per
 * string. Both paths build the layout first and then assign it as Content on the main thread.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Evletro.Companion.Efa.Views.Point;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class BottomPoiContentView : BottomBaseContentView
    {
        /// <summary>
        /// CreateInstance passes an Odv to Activator, which selects the Odv constructor of this
        /// type.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(BottomPoiContentView);


        public static BottomPoiContentView CreateInstance(Odv odv)
        {
            return (BottomPoiContentView) Activator.CreateInstance(TEMPLATE_TYPE, odv);
        }

        public BottomPoiContentView(Odv odv) : base(odv)
        {
            InitLayout();
            InitPOIContent();
        }

        public BottomPoiContentView(List<string> inputList) : base(inputList)
        {
            // A null list returns before InitLayout, so no layout or content is set.
            if(inputList == null)
            {
                return;
            }
            _inputList = inputList;

            InitLayout();
            InitInputListContent();
        }

        private void InitLayout()
        {
            // Replaces whatever layout the base class holds, with 10 units of padding on each
            // side.
            _contentLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10)
            };
        }

        void InitInputListContent()
        {
            foreach (string description in _inputList)
            {
                _contentLayout.Children.Add(GetValueLabel(description, false));
            }
            MainThreadHelper.InvokeOnMainThread(delegate
            {
                Content = _contentLayout;
            });
        }

        /// <summary>
        /// Virtual, so a subclass can render point details differently.
        /// </summary>
        protected virtual void InitPOIContent()
        {
            // The configured key order sets the display order; with a null list nothing is added
            // and Content is never assigned.
            List<string> attributes = AppConfig.Instance.BottomView_PoiDetails;
            if(attributes == null)
            {
                return;
            }
            foreach (string attribute in attributes)
            {
                if (_odv.Attributes.ContainsKey(attribute))
                {
                    Grid attributeGrid = new Grid();
                    attributeGrid.RowDefinitions.Add(
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        });
                    int column = 0;
                    // A key column appears only when a translation exists. For example,
                    // "POI_PHONE" with a "PoiDescLabel_POI_PHONE" entry gets an Auto key column
                    // and a Star value column, and its phone label goes to (1,0); without the
                    // entry the value fills the single column 0.
                    if (I18n.Has("PoiDescLabel_" + attribute))
                    {
                        attributeGrid.ColumnDefinitions.Add(
                            new ColumnDefinition
                            {
                                Width = GridLength.Auto
                            });
                        attributeGrid.ColumnDefinitions.Add(
                            new ColumnDefinition
                            {
                                Width = GridLength.Star
                            });
                        attributeGrid.Children.Add(GetKeyLabel(attribute, BottomBaseContentView.BottomViewType.POI, true), 0, 0);
                        column = 1;
                    }
                    else {
                        attributeGrid.ColumnDefinitions.Add(
                            new ColumnDefinition
                            {
                                Width = GridLength.Star
                            });
                    }

                    // The hyperlink check comes first, so a POI_PHONE value that counts as a
                    // hyperlink gets a hyperlink label.
                    if(IsHyperlink(_odv.Attributes[attribute]))
                    {
                        attributeGrid.Children.Add(GetHyperlinkLabel(_odv.Attributes[attribute]), column, 0);
                    } else if(attribute.Equals("POI_PHONE"))
                    {
                        attributeGrid.Children.Add(GetPhoneLabel(_odv.Attributes[attribute]), column, 0);
                    }
                    else
                    {
                        attributeGrid.Children.Add(GetValueLabel(_odv.Attributes[attribute], false), column, 0);
                    }

                    _contentLayout.Children.Add(attributeGrid);
                }
            }
            // The 50-unit spacer is added only when at least one attribute row exists.
            if(_contentLayout.Children.Count > 0)
            {
                _contentLayout.Children.Add(new BoxView { HeightRequest = 50 });
            }
            MainThreadHelper.InvokeOnMainThread(delegate
            {
                Content = _contentLayout;
            });
        }
    }
}
