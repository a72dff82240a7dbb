using Com.Evletro.Common.Efa.Basic;

namespace Evletro.Companion.Widget
{
    /// <summary>
    /// Sets a Odv (location) as current position the widget can go from from any other presenter
    /// </summary>
    public interface IWidgetCurrentPosition
    {
        /// <summary>
        /// Currentposition the specified odv.
        /// </summary>
        /// <param name="odv">Odv.</param>
        void Currentposition(Odv odv);
    }
}
