/*
 * Builds and sends a GET request for the product instances of one price level and product,
 * optionally narrowed to a tariff authority, and passes the parsed RelationKey objects to an
 * IHttpListener. The constructor gives a ProductInstanceResponseHandler the same list that
 * RelationKeys exposes and registers this object as that handler's listener, so parse callbacks
 * come back here. OnParsingStarting empties the list before a parse, OnNewObjectParsed forwards
 * each parsed object as a content update, and HandleResponse reports completion only while the
 * request is still active.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Tariff
{
    public class ProductInstanceRequest : HttpGetRequest, IEFAResponseListener
    {
        private string _priceLevel;

        /// <summary>
        /// Gets or sets the relation keys.
        /// </summary>
        /// <value>The relation keys.</value>
        public List<RelationKey> RelationKeys { get; private set; } = new List<RelationKey>();
        private string _productId;

        private string _tariffAuthority;


        public ProductInstanceRequest(string priceLevel, string tariffAuthority, string productId, IHttpListener listener)
        {

            _priceLevel = priceLevel;
            _tariffAuthority = tariffAuthority;
            _productId = productId;
            HttpListener = listener;
            // The handler gets this very list instance, so keys it adds during parsing appear in
            // RelationKeys without copying.
            EFAResponseHandler = new ProductInstanceResponseHandler(_tariffAuthority, RelationKeys);
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {

            String key = ProfileManager.Instance.GetActiveEfaKey();
            // The stop finder base URL is preferred, and BaseUrl applies only when that value is
            // null.
            String baseUrl = AppConfig.Instance.EfaConfigs[key].StopFinderRequest_BaseUrl;
            if (baseUrl == null)
            {
                baseUrl = AppConfig.Instance.EfaConfigs[key].BaseUrl;
            }
            // Example: with base "base", price level "2", product "7" and a null authority, the
            // query becomes "base/XML_PRODUCTINSTANCE_REQUEST?pricelevel=2&productId=7&" and then
            // the session suffix.
            string sb = baseUrl;
            if (!sb.EndsWith("/"))
            {
                sb += "/";
            }
            sb += "XML_PRODUCTINSTANCE_REQUEST?";

            sb += "pricelevel=";
            sb += _priceLevel;
            sb += "&";
            sb += "productId=";
            sb += _productId;
            sb += "&";

            // do not request mandatorily all products but the one matching the relation between the start and zone destination station
            if (_tariffAuthority != null)
            {
                sb += "tariffAuthority=";
                sb += _tariffAuthority;
                sb += "&";
            }


            if (!sb.EndsWith("&"))
                sb += "&";
            sb += GlobalDataManager.Instance.SessionAppIdAndCounter;
            return sb;
        }

        public void OnParsingStarting()
        {
            RelationKeys.Clear();
        }

        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            if (HttpListener != null)
            {
                HttpListener.OnContentUpdate(this, newObject);
            }
        }

        protected override void HandleResponse()
        {
            if (!IsActive)
            {
                return;
            }

            if (HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }

        }

        /// <summary>
        /// Calls Abort first when a request is still active, then issues a new one.
        /// </summary>
        public void Start()
        {
            if (IsActive) {
                Abort();
            }
            Request();
        }
    }
}
