using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views
{
    /// <summary>
    /// Strip along the bottom of the map holding its extra elements (copyright, buttons,
    /// navigation instructions), at most one per type, stacked in the order of the types.
    /// </summary>
    public class MapAdditionalElementsView : StackLayout
    {
        public enum AdditionalElementType
        {
            Instruction,
            Center,
            QRScanButton,
            Copyright
        }

        private readonly SortedDictionary<AdditionalElementType, View> _views = new SortedDictionary<AdditionalElementType, View>();

        public static MapAdditionalElementsView CreateInstance()
        {
            return new MapAdditionalElementsView { Spacing = 0 };
        }

        /// <summary>
        /// Puts the view in place of the one of the same type.
        /// </summary>
        public void UpdateView(View view, AdditionalElementType type)
        {
            _views[type] = view;
            Refresh();
        }

        public void RemoveView(AdditionalElementType type)
        {
            if (_views.Remove(type))
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            Children.Clear();
            foreach (View view in _views.Values.Where(v => v != null))
            {
                Children.Add(view);
            }
        }
    }
}
