
/*
 * Holds a tab's initial selection, caption and internally assigned index.
 */
namespace Com.Evletro.Common.Views
{
    public class SingleTabViewParameters
    {
        public bool IsSelected { get; set; }
        public string Label { get; set; }
        internal int Index { get; set; }
    }
}
