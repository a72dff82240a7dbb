/*
 * Streams a planner XML reply with XmlReader and turns it into callbacks. ParseResponse calls
 * StartDocument, then StartElement, a text capture or EndElement for each node that is not
 * self-closing, and finally EndDocument. StartElement appends each element's local name to
 * _currentPath and EndElement strips it again, so the base class and subclasses can match absolute
 * paths such as /efa/ers/err/co. The text of the latest text node is held in _innerText and read
 * when its element closes. Under /efa the base fills SessionId and RequestId from parameter
 * name/value pairs, and it builds errors and messages into EFAErrors and EFAMessages.
 */
using System;
using System.IO;
using System.Xml;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http
{
    /// <summary>
    /// Base for streamed readers of planner XML replies: it tracks the current element path in _currentPath
    /// and collects parameters, errors and messages found under /efa.
    /// </summary>
    public abstract class AbstractEFAResponseHandler
    {
        /// <summary>
        /// Filled as each /efa/ers/err element closes; nothing in this class clears it, so parsing
        /// a second reply with the same handler adds to the earlier errors.
        /// </summary>
        public ErrorContainer EFAErrors { get; set; } = new ErrorContainer();
        public MessageContainer EFAMessages { get; set; } = new MessageContainer();
        EfaMessage _currentEfaMessage = null;
        EFAError _currentError = default(EFAError);
        private string _currentParameterName = null;
        /// <summary>
        /// Set by Abort and checked by ParseResponse before each node.
        /// </summary>
        protected bool _isAborting = false;
        protected string _currentPath;
        protected string _innerText;
        public abstract string Name { get; }
        public IEFAResponseListener Listener { get; set; }
        public string RequestId { get; set; }
        public string SessionId { get; set; }

        public virtual void Abort()
        {
            _isAborting = true;
        }

        protected virtual void EndDocument()
        {
        }

        /// <summary>
        /// Subclasses overriding this must call the base, because only the base trims _currentPath; skipping
        /// that leaves every later path wrong.
        /// </summary>
        protected virtual void EndElement(String localName, string name)
        {
            // Parameters
            if (_currentPath.Equals("/efa/pas/pa/n"))
            {
                // A v element is interpreted through the name stored by the last closed n element,
                // so within pa the n must come before its v; names other than the three below are
                // ignored.
                _currentParameterName = _innerText;
            }
            else if (_currentPath.Equals("/efa/pas/pa/v"))
            {
                if (_currentParameterName.Equals("sessionID"))
                {
                    SessionId = _innerText;
                    EvletroLogger.i("REQUEST SessionID=" + _innerText);
                }
                else if (_currentParameterName.Equals("requestID"))
                {
                    RequestId = _innerText;
                    EvletroLogger.i("REQUEST RequestID=" + _innerText);
                }
                else if (_currentParameterName.Equals("serverID"))
                {
                    EvletroLogger.i("REQUEST ServerID=" + _innerText);
                }
            }
            // Errors
            else if (_currentPath.Equals("/efa/ers/err/mod"))
            {
                // Text that is not an EFAModule name leaves the module as it was when the err
                // element opened.
                if (Enum.TryParse(_innerText, out EFAModule module))
                {
                    _currentError.module = module;
                }
            }
            else if (_currentPath.Equals("/efa/ers/err/co"))
            {
                // int.Parse throws on empty or non-numeric text, and the exception leaves
                // ParseResponse.
                _currentError.code = int.Parse(_innerText);
            }
            else if (_currentPath.Equals("/efa/ers/err/u"))
            {
                _currentError.usage = _innerText;
            }
            else if (_currentPath.Equals("/efa/ers/err"))
            {
                // Added only when err closes, after its mod, co and u children have filled the
                // fields.
                EFAErrors.AddError(_currentError);
            }
            // Messages
            else if (_currentPath.Equals("/efa/msgs/msg/mod"))
            {
                // Only this exact text is mapped; any other module text leaves EfaModule at its
                // default.
                if (_innerText.Equals("itp-monomodal"))
                {
                    _currentEfaMessage.EfaModule = EFAModule.Itp_Monomodal;
                }
            }
            else if (_currentPath.Equals("/efa/msgs/msg/ty"))
            {
                _currentEfaMessage.Type = _innerText;
            }
            else if (_currentPath.Equals("/efa/msgs/msg/co"))
            {
                var number = 0;
                // Code text that does not parse becomes int.MaxValue, e.g. "x" gives 2147483647,
                // so ContainsMessage(int.MaxValue) finds such messages.
                if (!int.TryParse(_innerText, out number))
                {
                    number = int.MaxValue;
                }
                _currentEfaMessage.Code = number;
            }
            else if (_currentPath.Equals("/efa/msgs/msg/tx"))
            {
                _currentEfaMessage.Text = (_innerText);
            }
            else if (_currentPath.Equals("/efa/msgs/msg"))
            {
                EFAMessages.AddMessage(_currentEfaMessage);
            }

            // Removes the last "/name" segment, e.g. "/efa/pas/pa/n" with localName "n" finds the
            // last slash at index 11, removes 2 characters and leaves "/efa/pas/pa".
            _currentPath = _currentPath.Remove(_currentPath.LastIndexOf("/"), localName.Length + 1);
        }

        public virtual void ParseResponse(Stream inputStream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // With whitespace and comments suppressed, Text nodes carry only real content.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            using (XmlReader reader = XmlReader.Create(inputStream, settings))
            {
                StartDocument();
                while (reader.Read())
                {
                    // Returning here skips EndDocument, and leaving the using block still disposes
                    // the reader.
                    if (_isAborting)
                    {
                        return;
                    }
                    // Self-closing elements are skipped entirely, so they never change _currentPath and
                    // their paths are never matched.
                    if (reader.IsEmptyElement)
                    {
                        continue;
                    }
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.ProcessingInstruction:
                            break;
                        case XmlNodeType.Element:
                            StartElement(reader.LocalName, reader.Name);
                            break;
                        case XmlNodeType.Text:
                            // A later Text node overwrites an earlier one, so only the last text
                            // of an element is kept.
                            _innerText = reader.Value;
                            break;
                        case XmlNodeType.EndElement:
                            EndElement(reader.LocalName, reader.Name);
                            break;
                    }
                }
                EndDocument();
                reader.Dispose();
            }
        }

        /// <summary>
        /// ParseResponse does not call this, so callers invoke it themselves before parsing.
        /// </summary>
        public virtual void PrepareParsing()
        {

            if (Listener != null)
            {
                Listener.OnParsingStarting();
            }
        }

        protected virtual void StartDocument()
        {
        }

        protected virtual void StartElement(string localName, string name)
        {
            // _currentPath starts out null, which concatenates as empty, so the first root element gives
            // "/efa".
            _currentPath = _currentPath + "/" + localName;
            // Cleared so an element without text reads "" at its end, not the previous element's
            // text; a parent closing after its children still sees the last child's text.
            _innerText = "";
            // Resets the error when a new err opens, so values from the previous error do not
            // carry into it.
            if (_currentPath.Equals("/efa/ers/err"))
            {
                _currentError = default(EFAError);
            }
            else if (_currentPath.Equals("/efa/msgs/msg"))
            {
                _currentEfaMessage = new EfaMessage();
            }
        }
    }
}
