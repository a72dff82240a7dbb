/*
 * Parses a stop zone XML response into RelationKey objects and adds them to a given Odv. Each
 * zoneInfo element opens a new key, and its price level, area number and tariff authority children
 * fill the key's fields. Zone elements are gathered in a temporary list that is copied into the
 * key when the zones element closes. The key is added to the Odv's AdditionalStopInfo.RelationKeys
 * when its zoneInfo closes.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using System.Collections.Generic;


namespace Com.Evletro.Common.Efa.Http.Point
{
    public class StopZoneResponseHandler : AbstractEFAResponseHandler
    {
        //The Odv to which the Relation Keys have to be added
        private Odv _odv;

        private RelationKey _currentRelationKey = null;
        private List<string> _currentZones = null;

        public override string Name
        {
            get
            {
                return "StopZoneResponseHandler";
            }
        }

        public StopZoneResponseHandler(Odv odv)
        {
            this._odv = odv;
        }

        protected override void EndElement(string localName, string qName)
        {
            try
            {   
                //ENDE
                if (_currentPath.Equals(@"/efa/stopZones/stopZone/zoneInfos/zoneInfo/zones/zone"))
                {
                    // _currentZones is created when the enclosing zones element opens; a zone
                    // outside one finds it null, and the error is logged.
                    _currentZones.Add(_innerText); 
                }

                else if (_currentPath.Equals(@"/efa/stopZones/stopZone/zoneInfos/zoneInfo/addZoneInfo/pricelevel"))
                {
                    _currentRelationKey.PriceLevel = _innerText;
                }

                else if (_currentPath.Equals(@"/efa/stopZones/stopZone/zoneInfos/zoneInfo/addZoneInfo/areaNumber"))
                {
                    _currentRelationKey.ID = _innerText;
                }

                else if (_currentPath.Equals(@"/efa/stopZones/stopZone/zoneInfos/zoneInfo/addZoneInfo/tariffAuthority"))
                {
                    _currentRelationKey.Net = _innerText;
                }

                else if (_currentPath.Equals(@"/efa/stopZones/stopZone/zoneInfos/zoneInfo/zones") && _currentZones != null && _currentZones.Count > 0)
                {
                    _currentRelationKey.Zones.AddRange(_currentZones);
                }

                if (_currentPath.Equals(@"/efa/stopZones/stopZone/zoneInfos/zoneInfo"))
                {
                    // The Odv must already have an AdditionalStopInfo; otherwise the add throws,
                    // is logged, and the key is lost.
                    _odv.AdditionalStopInfo.RelationKeys.Add(_currentRelationKey);
                    _currentRelationKey = null;
                }

            }
            catch (System.Exception e)
            {
                EvletroLogger.e("xPath=" + _currentPath + " innertext=" + this._innerText);
                EvletroLogger.e(e);
            }
            base.EndElement(localName, qName);
        }

        protected override void StartElement(string localName, string name)
        {
            // The base call comes first so _currentPath already includes the opening element when
            // the paths are compared.
            base.StartElement(localName, name);
            if (_currentPath.Equals(@"/efa/stopZones/stopZone/zoneInfos/zoneInfo"))
            {
                _currentRelationKey = new RelationKey();
            }
            else if (_currentPath.Equals(@"/efa/stopZones/stopZone/zoneInfos/zoneInfo/zones"))
            {
                // A new list for each zones element keeps the zones of one zoneInfo out of the
                // next one.
                _currentZones = new List<string>();
            }
        }

        protected override void EndDocument()
        {
            base.EndDocument();
        }
    }
}
