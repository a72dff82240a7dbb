/*
 * Turns an XML serving-lines reply into Line objects as the parser reports element starts and
 * ends, matching the current element path against fixed paths. StartElement opens a new Line at
 * each sv element, and EndElement copies the collected inner text into the matching field. The end
 * of an m element hands the finished Line to the listener, adds it to ServingLines and clears it.
 * Both overrides share _currentLine, so fields only land in a Line opened by a preceding sv start.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using System.Collections.Generic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.ServingLines
{
	public class ServingLinesResponseHandler : AbstractEFAResponseHandler
	{
		Line _currentLine;
		/// <summary>
		/// Alias for the base class's current path; all matching goes through it.
		/// </summary>
		private string xpathsQueue => _currentPath;

        public List<Line> ServingLines { get; private set;}

		public override string Name
		{
			get
			{
				return "ServingLinesResponseHandler";
			}
		}

		public ServingLinesResponseHandler() : base()
		{
            ServingLines = new List<Line>();
		}

		protected override void EndElement(string localName, string qName)
		{
			try
			{
				// Comparisons are exact, so only elements at these full paths are read.
				if (xpathsQueue.Equals("/efa/services/sv/m/n"))
				{
					_currentLine.Name = _innerText;
				}
				else if (xpathsQueue.Equals("/efa/services/sv/m/nu"))
				{
					_currentLine.Number = _innerText;
				}
				else if (xpathsQueue.Equals("/efa/services/sv/m/ty"))
				{
					// int.Parse throws on non-numeric text; the catch below logs it and leaves the
					// field unchanged.
					_currentLine.MotType = int.Parse(_innerText);
				}
				else if (xpathsQueue.Equals("/efa/services/sv/m/co"))
				{
					_currentLine.MotCode = int.Parse(_innerText);
				}
				else if (xpathsQueue.Equals("/efa/services/sv/m/des"))
				{
					_currentLine.DestinationText = _innerText;
				}
				//ID Net Direction Extension Project

				else if (xpathsQueue.Equals("/efa/services/sv/m/dv/li"))
				{
					// Texts of five or more characters split into a two-character Branch and the
					// rest as Id, e.g. ab123 gives Branch ab and Id 123; shorter text becomes the
					// Id whole.
					if (_innerText.Length >= 5)
					{
						_currentLine.Branch = _innerText.Substring(0, 2);
						_currentLine.Id = _innerText.Substring(2);
					}
					else _currentLine.Id = _innerText;
				}

				else if (xpathsQueue.Equals("/efa/services/sv/m/dv/su"))
				{
					_currentLine.Extension = _innerText;
				}

				else if (xpathsQueue.Equals("/efa/services/sv/m/dv/pr"))
				{
					_currentLine.Project = _innerText;
				}

				else if (xpathsQueue.Equals("/efa/services/sv/m/dv/dct"))
				{
					_currentLine.Direction = _innerText;
				}

				else if (xpathsQueue.Equals("/efa/services/sv/m/dv/ne"))
				{
					_currentLine.Net = _innerText;
				}

				else if (xpathsQueue.Equals("/efa/services/sv/m"))
				{
					// The listener sees each Line before it is added to the list.
					if (this.Listener != null)
					{
						this.Listener.OnNewObjectParsed(this, _currentLine);
					}

					ServingLines.Add(_currentLine);
					// Cleared, so later fields need a new sv start before they can be stored.
					_currentLine = null;
				}
			}
			catch (Exception e)
			{
				// Errors are logged with the path and text, and parsing goes on with the next
				// element.
				EvletroLogger.e("xPath was: " + xpathsQueue + " Innertext was:" + _innerText);
				EvletroLogger.e(e);
			}

			// Runs even when a check above threw, since the catch does not return.
			base.EndElement(localName, qName);
		}

		protected override void StartElement(string localName, string name)
		{
			base.StartElement(localName, name);

			// Unlike EndElement, this test uses EndsWith, so an sv element at the end of a longer
			// path also opens a Line.
			if (xpathsQueue.EndsWith("/efa/services/sv"))
			{
				_currentLine = new Line();
			}
		}
	}
}
