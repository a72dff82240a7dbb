using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Efa
{
    namespace Basic
    {
        /// <summary>
        /// Class <c>Ticket</c> models a ticket in the context of public transport.
        /// </summary>
        /// <description>
        /// Objects of this class may represent a single ticket and / or a ticketing product in the context of public transportation. <br></br>
        /// Tickets can either be purchasable via the EFA cloud, or they can only be displayed with their fare and attributes in the ticket list. 
        /// <br></br> Furthermore, these objects can be saved to the local progressive knowledge base.
        /// </description>
        public class Ticket : INotifyPropertyChanged
        {
            /// <summary>
            /// Constant <c>DEFAULT_UNIT_NAME</c> describes the name of the tariff unit.
            /// </summary>
            public static string DEFAULT_UNIT_NAME = "Units";

            /// <summary>
            /// Constant <c>DEFAULT_CULTURE</c> describes the standard culture of tariff, which is "de-DE".
            /// </summary>
            public static string DEFAULT_CULTURE = "de-DE";

            /// <summary>
            /// Constant <c>DEFAULT_CURRENCY_FORMAT</c> describes the standard currency format.
            /// </summary>
            public static string DEFAULT_CURRENCY_FORMAT = "-fare- EUR";

            /// <summary>
            /// Inner class <c>ProductInformation</c> describes the informational detail of a ticket.
            /// </summary>
            public class ProductInformation
            {
                /// <summary>
                /// Gets or sets the allowed number of adults combinable with the ticket.
                /// </summary>
                public int AllowedNumberOfAdults { get; set; }

                /// <summary>
                /// Gets or sets the allowed number of children combinable with the ticket.
                /// </summary>
                public int AllowedNumberOfChildren { get; set; }
                
                /// <summary>
                /// Gets or sets the allowed number of animal combinable with the ticket.
                /// </summary>
                public int AllowedNumberOfAnimals { get; set; }
                
                /// <summary>
                /// Gets or sets the allowed number of bicycles combinable with the ticket.
                /// </summary>
                public int AllowedNumberOfBicycles { get; set; }
                
                /// <summary>
                /// Gets or sets the validity minutes of the ticket.
                /// </summary>
                public int ValidityMinutes { get; set; }
                
                /// <summary>
                /// Gets or sets the starting time of validity.
                /// </summary>
                public DateTime? StartTime { get; set; }
                
                /// <summary>
                /// Gets or sets the ending time of validity.
                /// </summary>
                public DateTime? EndTime { get; set; }
            }

            /// <summary>
            /// Property <c>FormattedFare</c> returns the fare as formatted string.
            /// </summary>
            public virtual string FormattedFare
            {
                get
                {
                    string formattedFare;

                    // Ticket ids listed in the app configuration get the bare fare number with no
                    // currency text and no fixed decimals. For example, 2.5 is shown as "2.5", not
                    // "2,50 EUR".
                    if (AppConfig.Instance.TicketList_DontShowCurrenyForTicketIds.Contains(this.Uid))
                    {
                        // Fare is -1 on a ticket built by the default constructor. That value is
                        // printed as it stands, because no branch checks for it.
                        formattedFare = (this.Fare).ToString();
                    }
                    else if (I18n.I18n.Has("CurrencyFormat"))
                    {
                        // getting currency from language file
                        System.Globalization.CultureInfo culture = I18n.I18n.CULTURE;
                        // The language file supplies a template in which "-fare-" is the
                        // placeholder. With the template "-fare- EUR" and a de-DE culture, a fare
                        // of 2.5 becomes "2,50 EUR". The fare always has two decimals here because
                        // of "F2".
                        formattedFare = I18n.I18n.Get("CurrencyFormat");
                        formattedFare = formattedFare.Replace("-fare-", Fare.ToString("F2", culture));
                    }
                    else
                    {
                        // getting currency by culture
                        System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(DEFAULT_CULTURE);
                        // The "c" format takes its symbol and decimal separator from
                        // DEFAULT_CULTURE, not from the app language. For example, 2.5 in de-DE
                        // gives "2,50 €".
                        formattedFare = Fare.ToString("c", culture);
                    }

                    // Replace all english numbers with vernacular format when available
                    formattedFare = I18n.I18n.TranslateNumbers(formattedFare);

                    return formattedFare;
                }
            }

            /// <summary>
            /// Gets or sets the ticket category.
            /// </summary>
            public string Category { get; set; }

            /// <summary>
            /// Gets or sets the date until which the ticket can be canceled.
            /// </summary>
            public DateTime CancellableTo { get; set; }

            /// <summary>
            /// Gets or sets the comment of the ticket.
            /// </summary>
            public string Comment { get; set; }

            /// <summary>
            /// Gets or sets the currency code of the ticket.
            /// </summary>
            public string CurrencyCode { get; set; }

            /// <summary>
            /// Gets or sets the attribute list containing ticket related information.
            /// </summary>
            /// <remarks>
            /// This list it not defined in any specification, therefore we cannot define the exact contents of this list.
            /// Generally all additional information that are not defined as ticket properties in our specification is contained here.
            /// </remarks>
            public Dictionary<string, string> Attributes { get; private set; } = new Dictionary<string, string>();

            /// <summary>
            /// Gets or sets the destination stop as <see cref="Odv"/> object. 
            /// </summary>
            public Odv Destination { get; set; }

            /// <summary>
            /// Gets or sets the fare of the ticket.
            /// </summary>
            public float Fare { get; set; }

            /// <summary>
            /// Gets or sets gross fare of the ticket.
            /// </summary>
            public float GrossFare { get; set; }

            /// <summary>
            /// Gets or sets the ticket key.
            /// </summary>
            public string Key { get; set; }
            
            /// <summary>
            /// Gets or sets the ticket name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the origin stop.
            /// </summary>
            public Odv Origin { get; set; }

            /// <summary>
            /// Gets or sets the ticket owner.
            /// </summary>
            /// <remarks>
            /// The ticket owner is where a ticket is shown in the ticket list.
            /// </remarks>
            public string OwnerType { get; set; }
            
            /// <summary>
            /// Gets or sets the person for which the ticket is valid.
            /// </summary>
            public string Person { get; set; }

            /// <summary>
            /// Gets or sets the information if a ticket can be purchased in the context of Ticket Ordering.
            /// </summary>
            private bool _purchasable;
            public bool Purchasable
            {
                get { return this._purchasable; }
                set
                {
                    this._purchasable = value;
                    this.OnPropertyChanged("Purchasable");
                }
            }

            /// <summary>
            /// Gets or sets whether the ticket is an artificial ticket.
            /// </summary>
            public bool IsArtificialTicket { get; set; }

            /// <summary>
            /// Gets or sets the timestamp at which the ticket was purchased.
            /// </summary>
            public DateTime PurchasedAt { get; set; }

            /// <summary>
            /// Gets or sets the selected ticketing backend by user. 
            /// </summary>
            public string SelectedTicketingBackend { get; set; }

            /// <summary>
            /// Gets or sets the reference unique id of the traffic network
            /// </summary>
            public string TrafficNetworkId { get; set; }

            /// <summary>
            /// Gets or sets the tariff area as string.
            /// </summary>
            public string TariffArea { get; set; }

            /// <summary>
            /// Gets or sets the array of ticketing backends as string.
            /// </summary>
            public string[] TicketingBackends { get; set; }
            
            /// <summary>
            /// Gets or sets the ticket extension object, see <see cref="TicketExtension"/> for detailed information.
            /// </summary>
            public TicketExtension TicketExtension { get; set; }
            
            /// <summary>
            /// Gets or sets the ticket backend icon locations.
            /// </summary>
            public string[] TicketingBackendIconLocations { get; set; }
            
            /// <summary>
            /// Gets or sets the touched zones.
            /// </summary>
            /// <remarks>
            /// The tariff zones touched by all partial trips.
            /// </remarks>
            private string _touchedZones;
            public string TouchedZones
            {
                get { return this._touchedZones; }
                set
                {
                    this._touchedZones = value;
                    this.OnPropertyChanged("TouchedZones");
                }
            }
            
            /// <summary>
            /// Gets or sets the ticket uid.
            /// </summary>
            public string Uid { get; set; }
            
            /// <summary>
            /// Gets or sets the ticket unit name.
            /// </summary>
            public string UnitName { get; set; }

            /// <summary>
            /// Gets or sets the ticket units.
            /// </summary>
            public string Units { get; set; }
            
            /// <summary>
            /// Gets or sets the price level for which the fare has been calculated.
            /// </summary>
            public string PriceLevelPublished { get; set; }

            /// <summary>
            /// Gets or sets the validity begin of the ticket.
            /// </summary>
            public DateTime ValidFrom { get; set; }

            /// <summary>
            /// Gets or sets the validity limit of the ticket.
            /// </summary>
            public DateTime ValidTo { get; set; }
            
            /// <summary>
            /// Gets or sets the set the first price level of the ticket.
            /// </summary>
            public int FromPr { get; set; }

            /// <summary>
            /// Gets or sets the last price level of the ticket.
            /// </summary>
            public int ToPr { get; set; }

            /// <summary>
            /// Gets or sets the information hierarchy level of the ticket.
            /// </summary>
            public int ViewHierarchyLevel { get; set; }

            /// <summary>
            /// Gets or sets the information about booking.
            /// </summary>
            public List<RelationKey> RelationKeys { get; private set; } = new List<RelationKey>();

            /// <summary>
            /// Gets or sets the product information.
            /// </summary>
            public ProductInformation ProductInfo { get; } = new ProductInformation();

            /// <summary>
            /// Event for notifying when a changed is made. <br></br>
            /// Usage: Ticket Ordering
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Method <c>OnPropertyChanged</c> invokes a property changed event for ticket view model bindings.
            /// </summary>
            /// <param name="propertyName">
            /// The name of the property that changed.
            /// </param>
            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Method <c>GetTranslatedName</c> translates a ticket name by mapping it with a Ticket_whatEverName_XX key in the requested language.
            /// </summary>
            /// <param name="key">
            /// The key to be translated.
            /// </param>
            /// <returns>
            /// Returns the translated key if possible, otherwise returns the string as passed.
            /// </returns>
            public static string GetTranslatedName(string key)
            {
                // The Ticket_ prefix plus underscores in place of spaces and dots forms the
                // language key. For example, "Day Ticket 1.5" becomes "Ticket_Day_Ticket_1_5".
                string translationKey = "Ticket_" + key.Replace(" ", "_");
                translationKey = translationKey.Replace(".", "_"); // note: language keys in files cannot contain dots.
                string translatedName = I18n.I18n.Get(translationKey);
                // A missing translation comes back as the key itself, so equality with the key
                // means "not found". In that case the caller's unchanged input is returned. A null
                // key throws on the Replace call above.
                if (translatedName.Equals(translationKey)) translationKey = key; else translationKey = translatedName;

                return translationKey;
            }

            /// <summary>
            /// Method <c>GetTranslatedNameChild</c> translates a ticket name for child tickets by mapping it with a Ticket_whatEverName_XX_Child key in the requested language.
            /// </summary>
            /// <param name="key">
            /// The key to be translated.
            /// </param>
            /// <returns>
            /// Returns the translated key if possible, otherwise returns the string as passed.
            /// </returns>
            public static string GetTranslatedNameChild(string key)
            {
                // Unlike GetTranslatedName, dots are not replaced here. A name containing a dot
                // therefore builds a key with a dot in it.
                string translationKey = "Ticket_" + key.Replace(" ", "_") + "_Child";
                string translatedName = I18n.I18n.Get(translationKey);
                // A missing translation is detected the same way: the lookup returns the key
                // itself, and the original name is returned.
                if (translatedName.Equals(translationKey)) translationKey = key; else translationKey = translatedName;

                return translationKey;
            }

            /// <summary>
            /// Method <c>GetMatchedName</c> checks for a ticket name if there is a matched name available.
            /// </summary>
            /// <param name="id">
            /// The id of ticket.
            /// </param>
            /// <param name="matchedName">
            /// The matched ticket name.
            /// </param>
            /// <returns>
            /// Returns true if there is a matched name, otherwise returns false.
            /// </returns>
            public static bool GetMatchedName(string id, out string matchedName)
            {
                matchedName = String.Empty;
                // When no matching list is configured, this returns false with matchedName set to
                // the empty string. A null id throws inside ContainsKey once the list exists.
                if (AppConfig.Instance.Ticket_IdToName_MatchingList != null && AppConfig.Instance.Ticket_IdToName_MatchingList.ContainsKey(id))
                {
                    matchedName = AppConfig.Instance.Ticket_IdToName_MatchingList[id];
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Ticket"/> class by default settings.
            /// </summary>
            public Ticket()
            {
                // CurrencyCode starts as the culture string "de-DE", not as an ISO currency code.
                // Fare -1 marks a ticket without a price.
                CurrencyCode = DEFAULT_CULTURE;
                UnitName = DEFAULT_UNIT_NAME;
                Fare = -1;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Ticket"/> class based on another object of the same type.
            /// </summary>
            /// <param name="ticket"> 
            /// The ticket to be copied.
            /// </param>
            public Ticket(Ticket ticket)
            {
                // The Attributes dictionary is shared by reference, so changing the attributes of
                // the copy also changes them on the source ticket.
                this.Attributes = ticket.Attributes;
                this.Uid = (ticket.Uid);
                // Rebuilding from Ticks keeps the ticks but sets Kind to Unspecified.
                this.CancellableTo = new DateTime(ticket.CancellableTo.Ticks);
                this.Category = (ticket.Category);
                if (ticket.Origin != null)
                {
                    // Origin, Destination and TicketExtension are copied through their own Copy
                    // methods, so the copy does not share these objects. When the source has null,
                    // the copy keeps null.
                    this.Origin = ticket.Origin.Copy();
                }
                if (ticket.Destination != null)
                {
                    this.Destination = (ticket.Destination.Copy());
                }
                this.CurrencyCode = (ticket.CurrencyCode);
                this.Fare = (ticket.Fare);
                this.GrossFare = (ticket.GrossFare);
                this.Key = (ticket.Key);
                this.Name = (ticket.Name);
                this.ViewHierarchyLevel = (ticket.ViewHierarchyLevel);
                this.Person = (ticket.Person);
                // This assignment goes through the setter, so PropertyChanged fires. No handler
                // can be attached yet during construction.
                this.Purchasable = (ticket.Purchasable);
                this.PurchasedAt = new DateTime(ticket.PurchasedAt.Ticks);
                this.SelectedTicketingBackend = (ticket.SelectedTicketingBackend);
                this.TariffArea = (ticket.TariffArea);
                if (ticket.TicketExtension != null)
                {
                    this.TicketExtension = ticket.TicketExtension.Copy();
                }
                
                // The array is copied element by element so the copy gets its own array. The
                // strings inside are shared.
                if (ticket.TicketingBackendIconLocations != null)
                {
                    this.TicketingBackendIconLocations = new String[ticket.TicketingBackendIconLocations.Length];
                    for (int i = 0; i < ticket.TicketingBackendIconLocations.Length; i++)
                    {
                        this.TicketingBackendIconLocations[i] = ticket.TicketingBackendIconLocations[i];
                    }
                }
                // RelationKeys and the ProductInfo values are not copied and keep their defaults.
                this.TicketingBackends = (string[])ticket.TicketingBackends?.Clone();
                this.TouchedZones = (ticket.TouchedZones);
                this.FromPr = (ticket.FromPr);
                this.ToPr = (ticket.ToPr);
                this.IsArtificialTicket = (ticket.IsArtificialTicket);
                this.OwnerType = (ticket.OwnerType);
                this.ValidFrom = new DateTime(ticket.ValidFrom.Ticks);
                this.ValidTo = new DateTime(ticket.ValidTo.Ticks);
                this.TrafficNetworkId = ticket.TrafficNetworkId;
                this.UnitName = (ticket.UnitName);
                this.Units = (ticket.Units);
            }

            /// <summary>
            /// Checks if two object of type <see cref="Ticket"> are equal.
            /// </see></summary>
            /// The used comparison criteria are: Key, Name, Person, Purchasable, PurchasedAt, TariffArea, Uid, UnitName, Units, ValidFrom and ValidTo.
            public override bool Equals(object obj)
            {
                // This is a reference comparison. Ticket does not overload ==, so it stays cheap.
                if (this == obj)
                {
                    return true;
                }
                if (obj == null)
                {
                    return false;
                }
                // An exact runtime type match is required, so a subclass instance never equals a
                // base Ticket that holds the same data.
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Ticket other = (Ticket)obj;
                if (Key == null)
                {
                    if (other.Key != null)
                    {
                        return false;
                    }
                }
                else if (!Key.Equals(other.Key))
                {
                    return false;
                }
                if (Name == null)
                {
                    if (other.Name != null)
                    {
                        return false;
                    }
                }
                else if (!Name.Equals(other.Name))
                {
                    return false;
                }
                if (Person == null)
                {
                    if (other.Person != null)
                    {
                        return false;
                    }
                }
                else if (!Person.Equals(other.Person))
                {
                    return false;
                }
                if (Purchasable != other.Purchasable)
                {
                    return false;
                }
                // PurchasedAt, ValidFrom and ValidTo are DateTime values and are never null. The
                // null branches therefore never run, and the value Equals below decides.
                if (PurchasedAt == null)
                {
                    if (other.PurchasedAt != null)
                    {
                        return false;
                    }
                }
                else if (!PurchasedAt.Equals(other.PurchasedAt))
                {
                    return false;
                }
                if (TariffArea == null)
                {
                    if (other.TariffArea != null)
                    {
                        return false;
                    }
                }
                else if (!TariffArea.Equals(other.TariffArea))
                {
                    return false;
                }
                if (Uid == null)
                {
                    if (other.Uid != null)
                    {
                        return false;
                    }
                }
                else if (!Uid.Equals(other.Uid))
                {
                    return false;
                }
                if (UnitName == null)
                {
                    if (other.UnitName != null)
                    {
                        return false;
                    }
                }
                else if (!UnitName.Equals(other.UnitName))
                {
                    return false;
                }
                // Units is compared with string ==, which compares values, so two null strings
                // count as equal.
                if (Units != other.Units)
                {
                    return false;
                }
                if (ValidFrom == null)
                {
                    if (other.ValidFrom != null)
                    {
                        return false;
                    }
                }
                else if (!ValidFrom.Equals(other.ValidFrom))
                {
                    return false;
                }
                if (ValidTo == null)
                {
                    if (other.ValidTo != null)
                    {
                        return false;
                    }
                }
                else if (!ValidTo.Equals(other.ValidTo))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Gets the hashcode of this object. <br></br>
            /// The used hashcodes are: Key, Name, Purchasable, PurchasedAt, TariffArea, Uid, UnitName, Units, ValidFrom and ValidTo.
            /// </summary>
            public override int GetHashCode()
            {
                // This uses the 31-multiplier scheme. Any field added to or removed from Equals
                // must be mirrored here. Person is compared in Equals but does not take part in
                // the hash. That is allowed, because equal objects still produce equal hashes.
                int result = 1;
                result = 31 * result + ((Key == null) ? 0 : Key.GetHashCode());
                result = 31 * result + ((Name == null) ? 0 : Name.GetHashCode());
                // Fixed odd constants are used so that true and false give different
                // contributions.
                result = 31 * result + (this.Purchasable ? 1231 : 1237);
                result = 31 * result + ((PurchasedAt == null) ? 0 : PurchasedAt.GetHashCode());
                result = 31 * result + ((TariffArea == null) ? 0 : TariffArea.GetHashCode());
                result = 31 * result + ((Uid == null) ? 0 : Uid.GetHashCode());
                result = 31 * result + ((UnitName == null) ? 0 : UnitName.GetHashCode());
                result = 31 * result + ((Units == null) ? 0 : Units.GetHashCode());
                result = 31 * result + ((ValidFrom == null) ? 0 : ValidFrom.GetHashCode());
                result = 31 * result + ((ValidTo == null) ? 0 : ValidTo.GetHashCode());
                return result;
            }


            /// <summary>
            /// Returns a string representation of the object.
            /// </summary>
            public override string ToString()
            {
                // Origin and Destination use the null-conditional operator, so a missing stop is
                // printed as an empty text instead of throwing.
                return "Ticket [uid=" + this.Uid + ", currencyCode=" + this.CurrencyCode + ", fare=" + this.Fare.ToString() + ", name=" + this.Name +
                        ", key=" + this.Key + ", tariffArea=" + this.TariffArea + ",  purchasedAt=" + this.PurchasedAt.ToString() +
                        " validFrom=" + this.ValidFrom.ToString() + ", origin=" + this.Origin?.ToString() + ", destination=" + this.Destination?.ToString() + "]";
            }

            /// <summary>
            /// Method <c>ToJSON</c> returns a JSON object containing the ticket information.
            /// </summary>
            /// <returns>
            /// The JSON object of the ticket.
            /// </returns>
            internal JObject ToJSON()
            {
                // The JSON keys here must match the ones read in FromJSON. Origin, Destination,
                // dates, Purchasable and the backend fields are not stored, so they are lost on a
                // round trip.
                JObject ticketJson = new JObject();

                ticketJson.Add("category", this.Category);
                ticketJson.Add("fare", this.Fare);
                ticketJson.Add("frompr", this.FromPr);
                ticketJson.Add("grossfare", this.GrossFare);
                ticketJson.Add("isartificial", this.IsArtificialTicket);
                ticketJson.Add("key", this.Key);
                ticketJson.Add("name", this.Name);
                ticketJson.Add("person", this.Person);
                ticketJson.Add("tariffarea", this.TariffArea);
                ticketJson.Add("topr", this.ToPr);
                ticketJson.Add("touchedzones", this.TouchedZones);
                ticketJson.Add("trafficnetwork", this.TrafficNetworkId);
                ticketJson.Add("uid", this.Uid);
                ticketJson.Add("unitname", this.UnitName);
                ticketJson.Add("units", this.Units);

                // The "attr" object is written only when Attributes exists. FromJSON accepts its
                // absence.
                if (this.Attributes != null)
                {
                    JObject attributesJson = new JObject();
                    ticketJson.Add("attr", attributesJson);

                    foreach (string key in this.Attributes.Keys)
                    {
                        // Attribute keys come from a Dictionary and are unique, so JObject.Add
                        // cannot throw on a duplicate name.
                        attributesJson.Add(key, this.Attributes[key]);
                    }
                }

                return ticketJson;
            }

            /// <summary>
            /// Method <c>FromJSON</c> returns a <see cref="Ticket"/> object containing the informations of a JSON input string.
            /// </summary>
            /// <param name="json">
            /// The json input string.
            /// </param>
            /// <returns>
            /// A <see cref="Ticket"/> object containing the informations of a JSON input string.
            /// </returns>
            internal static Ticket FromJSON(JObject json)
            {
                Ticket ticket = new Ticket();

                ticket.Category = (string)json["category"];
                // The explicit casts throw when a numeric or boolean key is missing or null, so
                // all of these keys must be present. The string casts accept a missing key and
                // give null.
                ticket.Fare = (float)json["fare"];
                ticket.FromPr = (int)json["frompr"];
                ticket.GrossFare = (float)json["grossfare"];
                ticket.IsArtificialTicket = (bool)json["isartificial"];
                ticket.Key = (string)json["key"];
                ticket.Name = (string)json["name"];
                ticket.Person = (string)json["person"];
                ticket.TariffArea = (string)json["tariffarea"];
                ticket.ToPr = (int)json["topr"];
                ticket.TouchedZones = (string)json["touchedzones"];
                ticket.TrafficNetworkId = (string)json["trafficnetwork"];
                ticket.Uid = (string)json["uid"];
                ticket.UnitName = (string)json["unitname"];
                ticket.Units = (string)json["units"];

                if (json["attr"] != null)
                {
                    // Each attribute value is stored as its JSON text. Non-string JSON values keep
                    // their token text form.
                    foreach (JProperty attribute_property in ((JObject)json["attr"]).Properties())
                    {
                        // AddOrReplace means that when the same name appears more than once, the
                        // last value wins instead of an exception being thrown.
                        ticket.Attributes.AddOrReplace(attribute_property.Name, attribute_property.Value.ToString());
                    }
                }

                return ticket;
            }
        }
    }
}
