/*
 * Immutable postal address entry with name, street, city and company strings, returned in the
 * array behind EvletroTicketingUserData.Addresses. Every value is set once in the constructor and
 * never checked, so any of them may be null or empty.
 */
namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    public class EvletroTicketingUserDataAddress
    {
        public string Firstname { get { return this._firstname; } }
        public string Lastname { get { return this._lastname; } }
        public string Street { get { return this._street; } }
        public string City { get { return this._city; } }
        public string Company { get { return this._company; } }

        private readonly string _firstname;
        private readonly string _lastname;
        private readonly string _street;
        private readonly string _city;
        private readonly string _company;

        public EvletroTicketingUserDataAddress(string firstname, string lastname, string street, string city, string company)
        {
            this._firstname = firstname;
            this._lastname = lastname;
            this._street = street;
            this._city = city;
            this._company = company;
        }
    }
    }
