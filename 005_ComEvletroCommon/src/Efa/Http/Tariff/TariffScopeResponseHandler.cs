/*
 * Turns the tariff scope XML reply into GISTariffRegion objects and appends them to a list
 * supplied by the caller. A new region is created when a tariffRegion element opens. Its Type, ID,
 * Key and Layer are set from the matching child elements as they close. The region is added to the
 * list when the tariffRegion element closes. Net is not read here, since TariffScopeRequest fills
 * it in afterwards.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Tariff
{
    public class TariffScopeResponseHandler : AbstractEFAResponseHandler {

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get
            {
                return "TariffScopeResponseHandler";
            }
        }

        /// <summary>
        /// This list is shared by reference with the caller, and this handler only appends to it.
        /// </summary>
        List<GISTariffRegion> _tariffRegions;
        GISTariffRegion _currentTariffRegion;



        /// <summary>
        /// Initializes a new instance of the <see cref="Com.Evletro.Common.Efa.Http.Tariff.TariffScopeResponseHandler"/> class.
        /// </summary>
        /// <param name="tariffRegions">Tariff regions.</param>
        public TariffScopeResponseHandler(List<GISTariffRegion> tariffRegions)
        {

            _tariffRegions = tariffRegions;
        }

        protected override void EndElement(String localName, String qName)
        {
            try
            {
                if (_currentPath.Equals("/efa/tariffScope/tariffRegions/tariffRegion"))
                {
                    // Child elements close before their parent, so any fields present in the reply
                    // are already set when the region is added.
                    _tariffRegions.Add(_currentTariffRegion);
                }
                else if (_currentPath.Equals("/efa/tariffScope/tariffRegions/tariffRegion/type"))
                {
                    _currentTariffRegion.Type = _innerText;
                }
                else if (_currentPath.Equals("/efa/tariffScope/tariffRegions/tariffRegion/id"))
                {
                    _currentTariffRegion.ID = _innerText;
                }
                else if (_currentPath.Equals("/efa/tariffScope/tariffRegions/tariffRegion/key"))
                {
                    _currentTariffRegion.Key = _innerText;
                }
                else if (_currentPath.Equals("/efa/tariffScope/tariffRegions/tariffRegion/layer"))
                {
                    _currentTariffRegion.Layer = _innerText;
                }


            }
            catch (Exception ex)
            {
                // Failures, such as a child element arriving before any tariffRegion start, are
                // logged with the path and text, and base.EndElement still runs below.
                EvletroLogger.e("xPath=" + _currentPath + " innertext=" + _innerText);
                EvletroLogger.e(ex);
            }
            base.EndElement(localName, qName);
        }

        protected override void StartElement(String localName, String name)
        {
            base.StartElement(localName, name);
            if (_currentPath.Equals("/efa/tariffScope/tariffRegions/tariffRegion"))
            {
                _currentTariffRegion = new GISTariffRegion();
            }
        }
    }
}
