/*
 * Keeps sets of draw class codes from 0 to 255 as 256-bit bitmasks, and names the byte codes used
 * for areas, lines and points. Bitmask spreads its bits over four 64-bit fields.
 * BucketForDrawClass picks the field and the single-bit mask for a code, and every set, unset and
 * test call goes through it by reference, so the change lands in the field itself. The int
 * overloads range-check a value before narrowing it to byte. Enumerator turns the fields back into
 * codes in ascending order. DrawClassCollection holds one Bitmask each for areas, lines and
 * points.
 */
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Gis
{
    public static class DrawClasses
    {
        /// <summary>
        /// A set of up to 256 byte codes: code n is bit n mod 64 of field n / 64, so _first holds
        /// 0-63 and _fourth holds 192-255. A new instance is empty, and every member changes the
        /// instance in place.
        /// </summary>
        public class Bitmask
        {
            /// <summary>
            /// Bits for codes 0-63, 64-127, 128-191 and 192-255, in declaration order.
            /// </summary>
            private ulong _first;
            private ulong _second;
            private ulong _third;
            private ulong _fourth;

            public Bitmask()
            {
                
            }

            /// <summary>
            /// Copies the four fields, so later changes to either instance do not reach the other.
            /// </summary>
            public Bitmask(Bitmask other)
            {
                _first = other._first;
                _second = other._second;
                _third = other._third;
                _fourth = other._fourth;
            }

            /// <summary>
            /// A null sequence leaves the set empty and out-of-range ints are skipped, because
            /// SetAll handles both cases.
            /// </summary>
            public Bitmask(IEnumerable<int> drawClasses)
            {
                SetAll(drawClasses);
            }



            /// <summary>
            /// OR-ing the mask into the field reached by reference sets one bit. For code 70 that
            /// is bit 6 of _second. Setting a code that is already set changes nothing.
            /// </summary>
            public void SetDrawClass(byte drawClass)
            {
                ulong mask = 0;
                ref ulong bucket = ref BucketForDrawClass(drawClass, out mask);
                bucket |= mask;
            }

            /// <summary>
            /// Values outside 0-255 are ignored without error. Without this check the byte cast
            /// would wrap, turning -1 into 255 and 256 into 0.
            /// </summary>
            public void SetDrawClass(int drawClass)
            {
                if(drawClass < 0 || drawClass > byte.MaxValue)
                {
                    return;
                }

                SetDrawClass((byte)drawClass);
            }

            /// <summary>
            /// A null sequence does nothing. Each value goes through the range-checked int
            /// overload, so bad values are skipped one by one.
            /// </summary>
            public void SetAll(IEnumerable<int> drawClasses)
            {
                if(drawClasses == null)
                {
                    return;
                }

                foreach(int i in drawClasses)
                {
                    SetDrawClass(i);
                }
            }
            /// <summary>
            /// Every byte is in range, so the values go straight to the byte overload. A null
            /// sequence does nothing here too.
            /// </summary>
            public void SetAll(IEnumerable<byte> drawClasses)
            {
                if (drawClasses == null)
                {
                    return;
                }

                foreach (byte b in drawClasses)
                {
                    SetDrawClass(b);
                }
            }

            /// <summary>
            /// AND-ing with the inverted mask clears only this code's bit. Clearing a code that is
            /// not set leaves the set unchanged.
            /// </summary>
            public void UnsetDrawClass(byte drawClass)
            {
                ulong mask = 0;
                ref ulong bucket = ref BucketForDrawClass(drawClass, out mask);
                bucket &= ~mask;
            }

            /// <summary>
            /// Out-of-range values are ignored, for the same wrapping reason as SetDrawClass(int).
            /// </summary>
            public void UnsetDrawClass(int drawClass)
            {
                if (drawClass < 0 || drawClass > byte.MaxValue)
                {
                    return;
                }

                UnsetDrawClass((byte)drawClass);
            }

            /// <summary>
            /// drawClasses must not be null, because foreach over null throws
            /// NullReferenceException. Out-of-range values are skipped by the int overload.
            /// </summary>
            public void UnsetAll(IEnumerable<int> drawClasses)
            {
                foreach (int i in drawClasses)
                {
                    UnsetDrawClass(i);
                }
            }
            /// <summary>
            /// drawClasses must not be null here either, because the loop runs without a check.
            /// </summary>
            public void UnsetAll(IEnumerable<byte> drawClasses)
            {
                foreach (byte b in drawClasses)
                {
                    UnsetDrawClass(b);
                }
            }

            /// <summary>
            /// Empties all 256 bits at once. The instance stays usable.
            /// </summary>
            public void Clear()
            {
                _first = 0;
                _second = 0;
                _third = 0;
                _fourth = 0;
            }

            /// <summary>
            /// Tests the one bit for the code. Here the ref return is only read, never written.
            /// </summary>
            public bool IsDrawClassSet(byte drawClass)
            {
                ulong mask = 0;
                ref ulong bucket = ref BucketForDrawClass(drawClass, out mask);
                return (bucket & mask) != 0;
            }

            /// <summary>
            /// Out-of-range values report as not set. So IsAllSet(IEnumerable&lt;int&gt;) returns
            /// false as soon as such a value appears.
            /// </summary>
            public bool IsDrawClassSet(int drawClass)
            {
                if (drawClass < 0 || drawClass > byte.MaxValue)
                {
                    return false;
                }

                return IsDrawClassSet((byte)drawClass);
            }

            /// <summary>
            /// Stops at the first missing code. An empty sequence gives true, and a null sequence
            /// throws when foreach starts.
            /// </summary>
            public bool IsAllSet(IEnumerable<byte> drawClasses)
            {
                foreach (byte b in drawClasses)
                {
                    if (!IsDrawClassSet(b))
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Same rules as the byte version, except that -1 or 300 make the result false.
            /// </summary>
            public bool IsAllSet(IEnumerable<int> drawClasses)
            {
                foreach (int i in drawClasses)
                {
                    if (!IsDrawClassSet(i))
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// OR-ing the four fields gives zero only when no bit is set anywhere.
            /// </summary>
            public bool IsEmpty()
            {
                return (_first | _second | _third | _fourth) == 0;
            }

            /// <summary>
            /// Yields set codes lazily in ascending order, with field i covering codes i*64 to
            /// i*64+63. Each found bit is cleared in the local copy only, so the while loop stops
            /// right after the highest set bit instead of scanning all 64. For example, _second =
            /// 0b101 yields 64 and 66, and then the loop ends. Each field is read when its turn
            /// comes, so changes made to the set during enumeration can show up in fields not yet
            /// read.
            /// </summary>
            public IEnumerable<byte> Enumerator()
            {
                for (int i = 0; i < 4; i++)
                {
                    ulong values = i == 0 ? _first : i == 1 ? _second : i == 2 ? _third : _fourth;
                    // sizeof(ulong) * 8 is 64 bits per field, giving offsets 0, 64, 128 and 192.
                    // count + offset is at most 255, so the byte cast does not wrap.
                    int offset = i * sizeof(ulong) * 8;

                    byte count = 0;

                    while(values != 0)
                    {
                        ulong mask = 1ul << count;

                        if((values & mask) != 0)
                        {
                            values &= ~mask;

                            yield return (byte) (count + offset);
                        }
                        count++;
                    }
                }
            }

            /// <summary>
            /// Gives the decimal text of each code, in the same order as Enumerator, for example
            /// "3" then "70".
            /// </summary>
            public IEnumerable<string> StringEnumerator()
            {
                foreach(byte b in Enumerator())
                {
                    yield return b.ToString();
                }
            }

            /// <summary>
            /// Maps a code to the field that holds it and to the bit inside that field. The field
            /// is returned by reference so callers can change it directly. Example: 200 is at least
            /// 192, so the mask is 1 &lt;&lt; 8 in _fourth, and 5 falls through to _first with 1
            /// &lt;&lt; 5. Each branch subtracts its lower bound, so the shift always stays within
            /// 0-63.
            /// </summary>
            private ref ulong BucketForDrawClass(byte drawClass, out ulong bitmask)
            {
                if (drawClass >= 192)
                {
                    bitmask = (ulong) 1 << (drawClass - 192);
                    return ref _fourth;
                }else if (drawClass >= 128)
                {
                    bitmask = (ulong)1 << (drawClass - 128);
                    return ref _third;
                }else if(drawClass >= 64)
                {
                    bitmask = (ulong)1 << (drawClass - 64);
                    return ref _second;
                }else
                {
                    bitmask = (ulong)1 << drawClass;
                    return ref _first;
                }
            }
        }

        /// <summary>
        /// One independent set per geometry kind. The fields are public, so callers may change them
        /// or replace them outright.
        /// </summary>
        public class DrawClassCollection
        {
            public Bitmask Areas;
            public Bitmask Lines;
            public Bitmask Points;

            /// <summary>
            /// All three masks start empty.
            /// </summary>
            public DrawClassCollection()
            {
                Areas = new Bitmask();
                Lines = new Bitmask();
                Points = new Bitmask();
            }

            /// <summary>
            /// Runs the empty constructor first, so the three masks exist before SetAll fills them.
            /// A null sequence leaves its mask empty, and out-of-range values are skipped.
            /// </summary>
            public DrawClassCollection(IEnumerable<int> areas, IEnumerable<int> lines, IEnumerable<int> points) : this()
            {
                Areas.SetAll(areas);
                Lines.SetAll(lines);
                Points.SetAll(points);
            }

            /// <summary>
            /// Copies each mask into a new Bitmask, so the two collections share no state. other
            /// and its three masks must not be null.
            /// </summary>
            public DrawClassCollection(DrawClassCollection other)
            {
                Areas = new Bitmask(other.Areas);
                Lines = new Bitmask(other.Lines);
                Points = new Bitmask(other.Points);
            }
        }

        /// <summary>
        /// Named area codes. Every value is a byte below 128, so only the first two Bitmask fields
        /// are ever touched by these codes. The numbering has gaps. Several names and values also
        /// appear in Point, and DrawClassCollection keeps areas and points in separate masks.
        /// </summary>
        public static class Area
        {
            public const byte Null = 0;
            public const byte Building = 1;
            public const byte Industry = 2;
            public const byte BuildingPublic = 3;
            public const byte ParkRide = 6;
            public const byte BikeRide = 7;
            public const byte TrafficCell = 8;
            public const byte DemandBus = 9;
            public const byte PedestrianZone = 10;
            public const byte Street = 11;
            public const byte Airport = 12;
            public const byte Track = 13;
            public const byte AirportRunway = 14;
            public const byte Green = 20;
            public const byte Forest = 21;
            public const byte Water = 22;
            public const byte Island = 23;
            public const byte Marsh = 24;
            public const byte Heath = 25;
            public const byte Desert = 26;
            public const byte Rock = 27;
            public const byte Ice = 28;
            public const byte Lake = 29;
            public const byte City = 30;
            public const byte County = 31;
            public const byte District = 32;
            public const byte State = 33;
            public const byte Country = 34;
            public const byte Place = 35;
            public const byte PoiNature = 36;
            public const byte PoiCamping = 37;
            public const byte PoiHistoric = 38;
            public const byte PoiGeneral = 39;
            public const byte PoiPublicTransport = 40;
            public const byte PoiWater = 41;
            public const byte PoiPublicBuilding = 42;
            public const byte PoiSchool = 43;
            public const byte PoiPostBank = 44;
            public const byte PoiCulture = 45;
            public const byte PoiGovernment = 46;
            public const byte PoiShopping = 47;
            public const byte PoiReligion = 48;
            public const byte PoiMedicine = 49;
            public const byte PoiSport = 50;
            public const byte PoiParking = 51;
            public const byte PoiFair = 52;
            public const byte PoiGastro = 53;
            public const byte PoiIndustry = 54;
            public const byte PoiHotel = 55;
            public const byte PoiPark = 56;
            public const byte PoiHistoShip = 57;
            public const byte PoiAirportGround = 58;
            public const byte PoiWaterFacility = 59;
            public const byte PoiCemetry = 60;
            public const byte PoiDepot = 61;
            public const byte PoiCoastProtection = 62;
            public const byte PoiAirportPublic = 63;
            public const byte PoiMilitary = 64;
            public const byte PoiAirportInternal = 65;
            public const byte PoiTrafficSpecial = 66;
            public const byte PoiOthers = 67;
            public const byte PoiPlace = 68;
            public const byte PoiInformation = 69;
            public const byte PoiSwimming = 70;
            public const byte PoiYouthHostel = 71;
            public const byte PoiLandmark = 72;
            public const byte Ban = 73;
            public const byte ITTransport = 74;
            public const byte PTTransport = 75;
            public const byte Shop = 76;
            public const byte Beacon = 77;
            public const byte Gateway = 78;
            public const byte MezzanineFloor = 79;
            public const byte TransferBuilding = 80;
            public const byte PartOfBuilding = 81;
            public const byte Lift = 82;
            public const byte Mining = 83;
            public const byte TariffZone = 84;
            public const byte AuthorityArea = 85;
            public const byte Stairway = 86;
            public const byte PostCodeRegion = 87;
            public const byte BuildingContour = 88;
            public const byte Agriculture = 89;
            public const byte Company = 90;
            public const byte CutOut = 91;
            public const byte WaitingRoom = 92;
            public const byte River = 93;
            public const byte Shore = 94;
            public const byte Roof = 95;
            public const byte PoiToilet = 96;
            public const byte Neighbourhood = 97;
            /// <summary>
            /// Generic1 to Generic20 take 101 to 120, the same in Area, Line and Point.
            /// </summary>
            public const byte Generic1 = 101;
            public const byte Generic2 = 102;
            public const byte Generic3 = 103;
            public const byte Generic4 = 104;
            public const byte Generic5 = 105;
            public const byte Generic6 = 106;
            public const byte Generic7 = 107;
            public const byte Generic8 = 108;
            public const byte Generic9 = 109;
            public const byte Generic10 = 110;
            public const byte Generic11 = 111;
            public const byte Generic12 = 112;
            public const byte Generic13 = 113;
            public const byte Generic14 = 114;
            public const byte Generic15 = 115;
            public const byte Generic16 = 116;
            public const byte Generic17 = 117;
            public const byte Generic18 = 118;
            public const byte Generic19 = 119;
            public const byte Generic20 = 120;
        }
        /// <summary>
        /// Named line codes. They are not declared in value order (BorderPlace is 90 among the
        /// 40s), so each code is known by its value, not by where it is declared.
        /// </summary>
        public static class Line
        {
            public const byte Null = 0;
            public const byte StreetXXL = 1;
            public const byte StreetXL = 2;
            public const byte StreetL = 3;
            public const byte StreetM = 4;
            public const byte StreetS = 5;
            public const byte StreetAux = 6;
            public const byte StreetAccessXXL = 7;
            public const byte StreetAccessXL = 8;
            public const byte BicycleRoad = 9;
            public const byte BikeHike = 10;
            public const byte StreetXS = 11;
            public const byte PedestrianHidden = 12;
            public const byte PedestrianZone = 13;
            public const byte PedestrianZoneXL = 14;
            public const byte PlatformWay = 15;
            public const byte CrossUnsecured = 17;
            public const byte RailCrossing = 18;
            public const byte Brunnel = 19;
            public const byte TrackRail = 20;
            public const byte Track1 = 21;
            public const byte Track2 = 22;
            public const byte Track3 = 23;
            public const byte TrackTram = 24;
            public const byte TrackMetro = 25;
            public const byte TrackPrimary = 26;
            public const byte TrackClosed = 27;
            public const byte RopeWay = 28;
            public const byte GeneralPartialRoute = 29;
            public const byte Water = 30;
            public const byte Ferry = 31;
            public const byte River = 32;
            public const byte Brook = 33;
            public const byte Rill = 34;
            public const byte Ditch = 35;
            public const byte Canal = 36;
            public const byte Cadastral = 38;
            public const byte BorderCountry = 40;
            public const byte BorderState = 41;
            public const byte BorderDistrict = 42;
            public const byte BorderCounty = 43;
            public const byte BorderCity = 44;
            public const byte BorderPlace = 90;
            public const byte Stairs = 45;
            public const byte Escalator = 46;
            public const byte Lift = 47;
            public const byte Ramp = 48;
            public const byte IndoorWay = 49;
            public const byte DetailTrack = 50;
            public const byte CrossOver = 51;
            public const byte UnderCrossing = 52;
            public const byte Foot = 53;
            public const byte Bike = 54;
            public const byte CrossWalk = 55;
            public const byte CrossTrafficLight = 56;
            public const byte FareZoneBound = 57;
            public const byte CorporateBound = 58;
            public const byte Pipeline = 59;
            public const byte Powerline = 60;
            public const byte Barrier = 61;
            public const byte EntryExit = 62;
            public const byte OutdoorStairs = 63;
            public const byte Stairway = 64;
            public const byte HikingTrail = 65;
            public const byte CyclePath = 66;
            public const byte OutdoorRamp = 67;
            public const byte Bridleway = 68;
            public const byte Wall = 80;
            public const byte WaterFacility = 81;
            public const byte Aeroway = 91;
            public const byte Roof = 95;
            public const byte Generic1 = 101;
            public const byte Generic2 = 102;
            public const byte Generic3 = 103;
            public const byte Generic4 = 104;
            public const byte Generic5 = 105;
            public const byte Generic6 = 106;
            public const byte Generic7 = 107;
            public const byte Generic8 = 108;
            public const byte Generic9 = 109;
            public const byte Generic10 = 110;
            public const byte Generic11 = 111;
            public const byte Generic12 = 112;
            public const byte Generic13 = 113;
            public const byte Generic14 = 114;
            public const byte Generic15 = 115;
            public const byte Generic16 = 116;
            public const byte Generic17 = 117;
            public const byte Generic18 = 118;
            public const byte Generic19 = 119;
            public const byte Generic20 = 120;
        }

        /// <summary>
        /// Named point codes. Like Area and Line, they fit in a byte and stay below 128.
        /// </summary>
        public static class Point
        {
            public const byte Null = 0;
            public const byte CityXS = 1;
            public const byte CityS = 2;
            public const byte CityM = 3;
            public const byte CityL = 4;
            public const byte CityXL = 5;
            public const byte Beacon = 8;
            public const byte CrossTrafficLight = 9;
            public const byte Stop = 10;
            public const byte ParkRide = 11;
            public const byte BikeRide = 12;
            public const byte Taxi = 13;
            public const byte StopPoint = 14;
            public const byte AdrPoint = 15;
            public const byte CarryBike = 17;
            public const byte KissRide = 18;
            public const byte CambioCar = 20;
            public const byte LinkPoint = 21;
            public const byte StopArea = 22;
            public const byte ImageRef = 25;
            public const byte SingleHouse = 27;
            public const byte Neighbourhood = 29;
            public const byte City = 30;
            public const byte County = 31;
            public const byte District = 32;
            public const byte State = 33;
            public const byte Country = 34;
            public const byte Place = 35;
            public const byte PoiNature = 36;
            public const byte PoiCamping = 37;
            public const byte PoiHistoric = 38;
            public const byte PoiGeneral = 39;
            public const byte PoiPublicTransport = 40;
            public const byte PoiWater = 41;
            public const byte PoiPublicBuilding = 42;
            public const byte PoiSchool = 43;
            public const byte PoiPostBank = 44;
            public const byte PoiCulture = 45;
            public const byte PoiGovernment = 46;
            public const byte PoiShopping = 47;
            public const byte PoiReligion = 48;
            public const byte PoiMedicine = 49;
            public const byte PoiSport = 50;
            public const byte PoiParking = 51;
            public const byte PoiFair = 52;
            public const byte PoiGastro = 53;
            public const byte PoiIndustry = 54;
            public const byte PoiHotel = 55;
            public const byte PoiPark = 56;
            public const byte PoiHistoShip = 57;
            public const byte PoiAirportGround = 58;
            public const byte PoiWaterFacility = 59;
            public const byte PoiCemetry = 60;
            public const byte PoiDepot = 61;
            public const byte PoiCoastProtection = 62;
            public const byte PoiAirportPublic = 63;
            public const byte PoiMilitary = 64;
            public const byte PoiAirportInternal = 65;
            public const byte PoiTrafficSpecial = 66;
            public const byte PoiOthers = 67;
            public const byte PoiPlace = 68;
            public const byte PoiInformation = 69;
            public const byte PoiSwimming = 70;
            public const byte PoiYouthHostel = 71;
            public const byte PoiLandmark = 72;
            public const byte TicketMachine = 73;
            public const byte TicketCounter = 74;
            public const byte Phone = 75;
            public const byte Information = 76;
            public const byte SignBoard = 77;
            public const byte PoiMuseum = 78;
            public const byte PoiToilet = 79;
            public const byte PoiMountainPeak = 80;
            public const byte PoiCycleParking = 81;
            public const byte PoiLookout = 82;
            public const byte PoiMonument = 83;
            public const byte PoiCavern = 84;
            public const byte PoiBank = 85;
            public const byte PoiSpring = 88;
            public const byte Spring = 89;
            public const byte WaitingRoom = 90;
            public const byte Luggage = 91;
            public const byte PoiCycleHire = 92;
            public const byte Bench = 93;
            public const byte EntryExit = 94;
            public const byte CentralPt = 99;
            public const byte Generic1 = 101;
            public const byte Generic2 = 102;
            public const byte Generic3 = 103;
            public const byte Generic4 = 104;
            public const byte Generic5 = 105;
            public const byte Generic6 = 106;
            public const byte Generic7 = 107;
            public const byte Generic8 = 108;
            public const byte Generic9 = 109;
            public const byte Generic10 = 110;
            public const byte Generic11 = 111;
            public const byte Generic12 = 112;
            public const byte Generic13 = 113;
            public const byte Generic14 = 114;
            public const byte Generic15 = 115;
            public const byte Generic16 = 116;
            public const byte Generic17 = 117;
            public const byte Generic18 = 118;
            public const byte Generic19 = 119;
            public const byte Generic20 = 120;
        }
    }
}
