using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.LineStops
{
    /// <summary>
    /// Fills the given Line from a streamed XML response by checking the current element path as
    /// each element closes. Only a small set of paths under "/efa/services/sv" is used, and all
    /// other elements are ignored.
    /// </summary>
    public class LineStopResponseHandler : AbstractEFAResponseHandler
    {
        private Line _line;
        private string xPath => _currentPath;

        public override string Name
        {
            get { return "LineStopResponseHandler"; }
        }

        public LineStopResponseHandler(Line line)
        {
            _line = line;
        }

        protected override void EndElement(String localName, String name)
        {
            try
            {
                // The compared paths end in the closing element's own name, so these checks run
                // before base.EndElement.
                if (xPath.Equals("/efa/services/sv/n"))
                {
                    _line.Name = _innerText;
                }
                else if (xPath.Equals("/efa/services/sv/nu"))
                {
                    _line.Number = _innerText;
                }
                else if (xPath.Equals("/efa/services/sv/ty"))
                {
                    int motType = -1;
                    if (!int.TryParse(_innerText, out motType))
                    {
                        // A missing or non-numeric "ty" gives -1 here, while the line finder
                        // handler uses int.MaxValue for the same case.
                        motType = -1;
                    }
                    _line.MotType = motType;
                }
                else if (xPath.Equals("/efa/services/sv/des"))
                {
                    _line.DestinationText = _innerText;
                }
                else if (xPath.Equals("/efa/services/sv/dv/stateless"))
                {
                    _line.EfaLineID = _innerText;
                }
            }
            catch (Exception e)
            {
                // A failing field is logged with its path and text, and parsing then goes on with
                // the next element.
                EvletroLogger.e("xPath=" + xPath + " innertext=" + _innerText);
                EvletroLogger.e(e);
            }
            base.EndElement(localName, name);
        }
    }
}
