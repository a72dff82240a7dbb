/*
 * A Xamarin.Forms View that holds a mixed list of shape objects. Each shape subscribes its own
 * PropertyChanged to OnPropertyChanged here, which raises the same property name again on this
 * view. Adding a shape and subscribing it are separate steps: AddGeometry only appends to the
 * list.
 */
namespace Com.Evletro.Common.Efa.Views.Geometry
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Xamarin.Forms;

    public class EvletroGeometry : View
    {
        List<object> _geometryList;

        /// <summary>
        /// The list takes objects of any type. Nothing here checks what is added.
        /// </summary>
        public List<object> GeometryList { get => _geometryList; set => _geometryList = value; }

        public EvletroGeometry()
        {
            GeometryList = new List<object>();
        }

        public void AddGeometry(object geometryObject)
        { 
            GeometryList.Add(geometryObject);
        }

        public void Clear()
        {
            // The null-conditional covers a GeometryList that was set to null through the public
            // setter.
            GeometryList?.Clear();
        }

        public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes the shape's property name on to the view's own change notification. The
            // sender is not passed along, so listeners learn which property changed but not which
            // shape changed it.
            OnPropertyChanged(e.PropertyName);
        }

        public void reDraw()
        {

        }
    }
}
