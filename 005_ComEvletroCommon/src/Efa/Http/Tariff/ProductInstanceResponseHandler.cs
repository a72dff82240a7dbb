/*
 * Parses the product instance XML reply into RelationKey objects and appends them to a list owned
 * by the request. StartElement creates a fresh key when a productInstance element opens.
 * EndElement fills the key's Name, ID, PriceLevel and Zones as the child elements close. When the
 * productInstance element itself closes, it writes the tariff authority into Net and adds the key
 * to the shared list. Paths are compared in full, so only elements at exactly these depths are
 * read.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Tariff
{
    public class ProductInstanceResponseHandler : AbstractEFAResponseHandler {

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get
            {
                return "ProductInstanceResponseHandler";
            }
        }

        /// <summary>
        /// This list is shared with ProductInstanceRequest, and entries are only appended here.
        /// </summary>
        List<RelationKey> _relationKeys;
        /// <summary>
        /// This key is replaced at each productInstance start, so every added key is a separate
        /// object.
        /// </summary>
        RelationKey _currentRelationKey;

        readonly string _tariffAuthority;

        /// <summary>
        /// Initializes a new instance of the <see cref="Com.Evletro.Common.Efa.Http.Tariff.ProductInstanceResponseHandler"/> class.
        /// </summary>
        /// <param name="tariffAuthority">Tariff authority.</param>
        /// <param name="relationKeys">Relation keys.</param>
        public ProductInstanceResponseHandler(String tariffAuthority, List<RelationKey> relationKeys)
        {
            _tariffAuthority = tariffAuthority;
            _relationKeys = relationKeys;
        }

        protected override void EndElement(String localName, String qName)
        {
            try
            {
                if (_currentPath.Equals("/efa/productInstances/productInstance"))
                {
                    // Net comes from the constructor argument rather than the XML, so all keys in
                    // one reply carry the same authority, which may be null.
                    _currentRelationKey.Net = _tariffAuthority;
                    _relationKeys.Add(_currentRelationKey);
                }
                else if (_currentPath.Equals("/efa/productInstances/productInstance/name"))
                {
                    _currentRelationKey.Name = _innerText;
                }
                else if (_currentPath.Equals("/efa/productInstances/productInstance/areaNumber"))
                {
                    _currentRelationKey.ID = _innerText;
                }
                else if (_currentPath.Equals("/efa/productInstances/productInstance/pricelevel"))
                {
                    _currentRelationKey.PriceLevel = _innerText;
                }
                else if (_currentPath.Equals("/efa/productInstances/productInstance/id"))
                {
                    // Each id element adds one zone, so repeated ids give several zones in
                    // document order.
                    _currentRelationKey.Zones.Add(_innerText);
                }


            }
            catch (Exception ex)
            {
                EvletroLogger.e("xPath=" + _currentPath + " innertext=" + _innerText);
                EvletroLogger.e(ex);
            }
            // This call sits outside the try, so it runs even when an assignment threw, for
            // example when a child arrives before any productInstance has created a key.
            base.EndElement(localName, qName);
        }

        protected override void StartElement(String localName, String name)
        {
            base.StartElement(localName, name);
            // The path check runs after the base call, which is assumed to have pushed this
            // element onto _currentPath.
            if (_currentPath.Equals("/efa/productInstances/productInstance"))
            {
                _currentRelationKey = new RelationKey();
            }
        }
    }
}
