/*
 * Plain settings holder for one tab: label, index and default selected state.
 */
namespace Com.Evletro.Common.Views
{
    public class SingleTabVieParameters
    {
        public bool IsSelectedDefaultValue { get; set; }
        public string Label { get; set; }
        public int Index { get; set; }
    }
}
