namespace Com.Evletro.Common.Http
{
    /**
	 * Interface to define the methods that are required to listen to a HttpRequest
	 */
    public interface IHttpListener
    {
        /**
		 * Called as soon as the request was aborted.
		 *
		 * @param request The request that was aborted
		 */
        void OnAborted(HttpRequest request);

        /**
		 * Called when new object content of a request is available.
		 *
		 * @param request The request that delivered the content
		 */
        void OnContentUpdate(HttpRequest request, object newParsedObject);
        /// <summary>
        /// Called once the response has arrived, separately from the content updates.
        /// </summary>
        void OnResponseReceived(HttpRequest request);
    }
}
