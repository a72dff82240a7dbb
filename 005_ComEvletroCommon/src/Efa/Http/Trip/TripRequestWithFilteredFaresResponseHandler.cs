/*
 * Parses an XML trip response as a stream of element events and fills in a Trip with the fare
 * tickets found under each tc element and the tariff zones found under zs. ParseResponse walks the
 * nodes and calls StartElement and EndElement, which share a stack of open element names and the
 * last text read. StartElement creates a fresh adult and child ticket at each tc. EndElement fills
 * them from the child elements and adds them to the Trip when the tc closes. Elsewhere, EndElement
 * stores the gap between the local clock and the server time as a global value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Efa.Http.Trip
{
    public class TripRequestWithFilteredFaresResponseHandler : AbstractEFAResponseHandler
    {
        /// <summary> Contains the parsed Result.</summary>
        public Com.Evletro.Common.Efa.Basic.Trip Trip { get; private set; }

        public override string Name => "TripRequestWithFilteredFaresResponseHandler";

        /// <summary>
        /// Maps a partial-trip position to the adult tickets whose fromPR or ix points there;
        /// cleared at every tp.
        /// </summary>
        private Dictionary<int, List<Ticket>> _partialTripTickets = new Dictionary<int, List<Ticket>>();

        /// <summary>
        /// Stack of the local names of the open elements; the last entry is the element being
        /// closed.
        /// </summary>
        private readonly List<string> _xPath = new List<string>();

        /// <summary>
        /// Fares are parsed with this culture, so the decimal separator is a dot.
        /// </summary>
        private System.Globalization.CultureInfo enUs = new System.Globalization.CultureInfo("en-us");

        /// <summary>
        /// The trip may be null; StartElement then creates one at the first tp element.
        /// </summary>
        public TripRequestWithFilteredFaresResponseHandler(Com.Evletro.Common.Efa.Basic.Trip trip)
        {
            Trip = trip;   
        }

        public override void ParseResponse(System.IO.Stream inputStream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;

			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			
			// Rewinds to the start, so the stream must be seekable and may already have been read.
			inputStream.Position = 0;

			using (XmlReader xpp = XmlReader.Create(inputStream, settings))
			{
				while (xpp.Read())
				{
					// Checked before each node; returning here also skips EndDocument.
					if (_isAborting)
					{
						return;
					}
					// Self-closing elements produce no EndElement node, so skipping them keeps the
					// pushes and pops on the name stack paired; an empty tc therefore yields no
					// tickets.
					if(xpp.IsEmptyElement) continue;
					switch (xpp.NodeType)
					{
						case XmlNodeType.Element:
							StartElement(xpp.LocalName, xpp.Name);
							break;
						case XmlNodeType.Text:
							// Kept until the next text node or StartElement, so EndElement sees
							// the last text read before the closing tag.
							_innerText = xpp.Value;
							break;
                        case XmlNodeType.EndElement:
							EndElement(xpp.LocalName, xpp.Name);
							break;
					}
				}

				EndDocument();
			}
        }

        protected override void EndDocument()
        {
            
        }

        protected override void EndElement(string localName, string qName)
        {
            string currElement = null;
			string parentElement = null;
			try
			{
				currElement = _xPath[_xPath.Count - 1];
				if (_xPath.Count > 1)
				{
					parentElement = _xPath[_xPath.Count - 2];
				}
				if (currElement.Equals("now"))
				{
					try
					{
						System.DateTime now = new System.DateTime(); 
						
						// The T separator is replaced so that both "2024-01-01T10:00:00" and
						// space-separated forms fit the pattern.
						if(DateTime.TryParseExact(_innerText.Replace("T"," "), "yyyy-MM-dd HH:mm:ss",CultureInfo.InvariantCulture,DateTimeStyles.None,out now))
						{
							// Milliseconds that the local clock is ahead of the server; a local
							// clock 1.5 s ahead gives 1500, one behind gives a negative value.
							long serverTime = (DateTime.Now.Ticks - now.Ticks) / TimeSpan.TicksPerMillisecond;

							GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", serverTime);
						}
						else
						{
							GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", 0);
						}
					}
					catch (Exception e)
					{
						GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", 0);
						EvletroLogger.w(e);
					}
				}
				else if (currElement.Equals("n") && parentElement.Equals("tc"))
				{
					string adultTicket = Ticket.GetTranslatedName(_innerText);
					string childTicket = Ticket.GetTranslatedNameChild(_innerText);
					_currentTicketAdult.Name = adultTicket;
					_currentTicketAdult.Key = _innerText;
					_currentTicketChild.Name = childTicket;
					// The child ticket shares the adult key with a "_Child" suffix, so the two
					// stay distinct.
					_currentTicketChild.Key = _innerText + "_Child";
				}
				else if (currElement.Equals("fa") && parentElement.Equals("tc"))
				{
					if (_innerText.Trim().Length > 0)
					{
						float value = -1f;
						// Only a decimal point is allowed, so "2.80" parses but "-1" or "1,200.00"
						// fail and give -1, which keeps the ticket out of the trip at the tc end.
						if(!float.TryParse(_innerText, NumberStyles.AllowDecimalPoint, enUs, out value))
						{
							value = -1f;
						}
						_currentTicketAdult.Fare = value;
					}
				}
				else if (currElement.Equals("net") && parentElement.Equals("tc"))
				{
					string trafficNetworkId = _innerText.Trim();
					_currentTicketAdult.TrafficNetworkId = trafficNetworkId;
					_currentTicketChild.TrafficNetworkId = trafficNetworkId;
				}
				else if (currElement.Equals("pe") && parentElement.Equals("tc"))
				{
					string ticketPerson = _innerText.Trim();
					_currentTicketAdult.Person = ticketPerson;
					_currentTicketChild.Person = ticketPerson;
				}
				else if (currElement.Equals("fc") && parentElement.Equals("tc"))
				{
					if (_innerText.Trim().Length > 0)
					{
						float value = -1f;
						if(!float.TryParse(_innerText, NumberStyles.AllowDecimalPoint, enUs, out value))
						{
							value = -1f;
						}
						_currentTicketChild.Fare = value;
					}
				}
				else if (currElement.Equals("ua") && parentElement.Equals("tc"))
				{
					if (_innerText.Trim().Length > 0)
					{
						_currentTicketAdult.Units = _innerText.Trim();
					}
					else
					{
						// A blank units element clears the value instead of leaving the earlier
						// one.
						_currentTicketAdult.Units = null;
					}
				}
				else if (currElement.Equals("uc") && parentElement.Equals("tc"))
				{
					if (_innerText.Trim().Length > 0)
					{
						_currentTicketChild.Units = _innerText.Trim();
					}
					else
					{
						_currentTicketChild.Units = null;
					}
				}
				else if (currElement.Equals("un") && parentElement.Equals("tc"))
				{
					_currentTicketAdult.UnitName = _innerText;
					_currentTicketChild.UnitName = _innerText;
				}
				else if (currElement.Equals("id") && parentElement.Equals("tc"))
				{
					// Both id and ida set the adult Uid, so whichever comes later wins.
					_currentTicketAdult.Uid = _innerText;
				}
				else if (currElement.Equals("ida") && parentElement.Equals("tc"))
				{
					_currentTicketAdult.Uid = _innerText;
				}
				else if (currElement.Equals("idc") && parentElement.Equals("tc"))
				{
					_currentTicketChild.Uid = _innerText;
				}
				else if (currElement.Equals("cat")&& parentElement.Equals("tc"))
				{
					_currentTicketAdult.Category = _innerText;
					_currentTicketChild.Category = _innerText;
				}
				else if (currElement.Equals("z") && parentElement.Equals("zs"))
				{
					Trip.TariffZones.Add(_innerText);
				}
				else if((currElement.Equals("ix") || currElement.Equals("fromPR")) && parentElement.Equals("tc"))
				{
					try
					{
						int prIndex = -1;
						// TryParse sets prIndex to 0 on failure, so only a literal -1 skips the
						// mapping.
						int.TryParse(_innerText, out prIndex);
						if (prIndex != -1)
						{
							// Turns an index that counts only non-artificial partial trips into a
							// position in Trip.PartialTrips. With [normal, artificial, normal] and
							// index 1, the artificial trip at i=1 raises it to 2, which matches at
							// i=2. An index beyond the list throws, and the catch logs it, so the
							// ticket is not recorded.
							for(int i = 0; ; i++)
							{
								if(Trip.PartialTrips[i].IsArtificialInterchange)
								{
									prIndex++;
								}
								if(prIndex == i)
								{
									break;
								}
							}
						}
						List<Ticket> tickets = null;
						if (!_partialTripTickets.ContainsKey(prIndex))
						{
							tickets = new List<Ticket>();
							_partialTripTickets.AddOrReplace(prIndex, tickets);
						}
						else
						{
							_partialTripTickets.TryGetValue(prIndex, out tickets);
						}
						_currentTicketAdult.FromPr = prIndex;
						tickets.Add(_currentTicketAdult);
					}
					catch(Exception e)
					{
						EvletroLogger.e(e);
					}
				}
				else if (currElement.Equals("toPR") && parentElement.Equals("tc"))
				{
					try
					{
						int prIndex = -1;
						int.TryParse(_innerText, out prIndex);
						if (prIndex != -1)
						{
							for(int i = 0; ; i++)
							{
								if(Trip.PartialTrips[i].IsArtificialInterchange)
								{
									prIndex++;
								}
								if(prIndex == i)
								{
									break;
								}
							}
						}
						_currentTicketAdult.ToPr = prIndex;
					}
					catch(Exception e)
					{
						EvletroLogger.e(e);
					}
				}
				else if (localName.Equals("tc"))
				{
					// A ticket is added only with a positive fare, so unset or unparsable fares
					// leave it out.
					if(_currentTicketAdult.Fare > 0)
					{
						// Adult tickets whose name contains the configured single-ticket
						// identifier go through the AddTicket overload that takes 0.
						if(AppConfig.Instance.Ticket_SingleTicketIdentifier != null && _currentTicketAdult.Name.Contains(AppConfig.Instance.Ticket_SingleTicketIdentifier))
						{
							Trip.AddTicket(0, _currentTicketAdult);
						}
						else
						{
							Trip.AddTicket(_currentTicketAdult);
						}
					}
					if(_currentTicketChild.Fare > 0) Trip.AddTicket(_currentTicketChild);
				}
			}
			catch (Exception exception)
			{
				EvletroLogger.e("LocalName was: " + localName + " Parent was:" + parentElement);
				EvletroLogger.e(exception);
			}
			// Popped outside the try, so the stack stays in step with the document even when a
			// handler throws.
			_xPath.RemoveAt(_xPath.Count - 1);
        }

		private Ticket _currentTicketAdult;
		private Ticket _currentTicketChild;

		protected override void StartElement(string localName, string qName)
		{
			
			_innerText = "";
			_xPath.Add(localName);
			if (localName.Equals("tp"))
			{
				if(Trip == null)
                {
                    Trip = new Com.Evletro.Common.Efa.Basic.Trip();
                }
                // Each tp starts a new set of partial-trip ticket lists.
                _partialTripTickets.Clear();
			}
			else if (localName.Equals("tc"))
			{
				_currentTicketAdult = new Ticket();
				_currentTicketChild = new Ticket();
			}
		}

        
    }
}
