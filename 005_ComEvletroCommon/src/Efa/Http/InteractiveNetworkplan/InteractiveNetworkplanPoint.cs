using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Efa.Http.InteractiveNetworkplan
{
    /// <summary>
    /// A tappable area of the interactive network plan and the stop it stands for.
    /// </summary>
    public class InteractiveNetworkplanPoint
    {
        public string OdvId { get; set; }

        public string OdvName { get; set; }

        public EvletroPolygon Polygon { get; set; }
    }
}
