using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Evletro.Companion.ViewModels.Lines
{
    /// <summary>
    /// A line shown above its route on the map: icon, number and destination.
    /// </summary>
    public class LineViewModel
    {
        public LineViewModel(Line line)
        {
            Line = line;
        }

        public Line Line { get; private set; }

        public ImageSource IconSource
        {
            get { return ImageHelper.GetLineImageSource(Line); }
        }

        public string LineNumber
        {
            get { return Line.Number; }
        }

        public string LineDestination
        {
            get { return Line.DestinationText; }
        }
    }
}
