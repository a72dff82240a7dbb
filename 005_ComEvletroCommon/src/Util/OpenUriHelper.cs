/*
 * Sends a URI to the first registered handler that accepts it, and is itself a handler, so helpers
 * can be nested inside one another. Handlers are kept in one ordered list, and the order in which
 * they are added or inserted decides which one wins when several accept the same URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Evletro.Common.Util
{
    public interface IOpenUriHandler
    {
        bool CanOpenUri(Uri uri, Dictionary<string, object> args = null);

        bool OpenUri(Uri uri, Dictionary<string, object> args = null);
    }

    public class OpenUriHelper : IOpenUriHandler
    {
        private List<IOpenUriHandler> _handlers = new List<IOpenUriHandler>();

        public OpenUriHelper()
        {
        }

        /// <summary>
        /// Copies the given handlers as they are, without the duplicate check that AddHandler
        /// applies.
        /// </summary>
        public OpenUriHelper(IEnumerable<IOpenUriHandler> handlers)
        {
            _handlers.AddRange(handlers);
        }

        /// <summary>
        /// A handler already in the list is ignored. With an index the handler is inserted at that
        /// position, so index 0 gives it first say in OpenUri.
        /// </summary>
        public void AddHandler(IOpenUriHandler handler, int? index = null)
        {
            if (_handlers.Contains(handler)) return;

            if (!index.HasValue)
            {
                _handlers.Add(handler);
                return;
            }

            _handlers.Insert(index.Value, handler);
        }

        public void AddHandlers(IEnumerable<IOpenUriHandler> handlers)
        {
            foreach (var handler in handlers)
            {
                AddHandler(handler);
            }
        }

        public void RemoveHandler(IOpenUriHandler handler)
        {
            if (handler == null) return;

            _handlers.Remove(handler);
        }

        public void RemoveHandlers(IEnumerable<IOpenUriHandler> handlers)
        {
            foreach (var handler in handlers)
            {
                RemoveHandler(handler);
            }
        }

        public bool CanOpenUri(Uri uri, Dictionary<string, object> args = null)
        {
            return _handlers.Any(arg => arg.CanOpenUri(uri, args));
        }

        public bool OpenUri(Uri uri, Dictionary<string, object> args = null)
        {
            // Only the first handler that accepts the URI is tried; if its OpenUri returns false,
            // the result is false and no later handler is asked.
            var handler = _handlers.Find(arg => arg.CanOpenUri(uri, args));
            return handler != null && handler.OpenUri(uri, args);
        }
    }
}
