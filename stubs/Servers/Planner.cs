// Stand-in for the journey planner's router: a connection scan over the timetable that Network
// generates, bounded in the number of vehicles taken, with walks to and from coordinates and
// between stops close to each other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evletro.Stubs.Servers
{
    public class Leg
    {
        /// <summary>null for a walk.</summary>
        public Run Run;
        public int From, To;
        public Location Origin, Destination;
        public DateTime Dep, Arr;
        public int Minutes;
        public bool IsWalk => Run == null;
    }

    public class Journey
    {
        public List<Leg> Legs = new List<Leg>();
        public DateTime Dep => Legs[0].Dep;
        public DateTime Arr => Legs[Legs.Count - 1].Arr;
        public int Changes => Math.Max(0, Legs.Count(l => !l.IsWalk) - 1);
        public string Key => string.Join("|", Legs.Select(l => (l.Run?.Code.ToString() ?? "w") + "@" + l.Dep.ToString("yyyyMMddHHmm")));
    }

    public class PlanOptions
    {
        public HashSet<int> ExcludedMots = new HashSet<int>();
        /// <summary>null: every means of transport.</summary>
        public HashSet<int> IncludedMots;
        public string ExcludedLine;
        public int MaxLegs = 6;
        public int MaxWalkMinutes = 15;
        public int TransferMinutes = 2;
        public double WalkSpeed = 80;
    }

    public class Planner
    {
        struct Conn
        {
            public Run Run;
            public int I;
            public DateTime Dep, Arr;
        }

        enum How { None, Origin, Vehicle, Foot }

        struct Label
        {
            public How How;
            public Run Run;
            public int Board, Alight;
            public int FromStop;
            public int Minutes;
        }

        readonly Network _net;
        readonly PlanOptions _options;
        readonly List<Conn> _conns = new List<Conn>();
        readonly Dictionary<Stop, int> _index = new Dictionary<Stop, int>();
        readonly List<(int to, int minutes)>[] _foot;

        public Planner(Network net, PlanOptions options, DateTime around)
        {
            _net = net;
            _options = options;
            for (int i = 0; i < net.Stops.Count; i++)
                _index[net.Stops[i]] = i;
            _foot = net.Stops.Select(a => net.Stops.Where(b => b != a && Network.Distance(a, b) <= net.FootpathMetres)
                .Select(b => (_index[b], net.WalkMinutes(Network.Distance(a, b), options.WalkSpeed))).ToList()).ToArray();
            foreach (var run in net.RunsAround(around).Where(Allowed))
                for (int i = 0; i + 1 < run.Stops.Length; i++)
                    _conns.Add(new Conn { Run = run, I = i, Dep = run.Times[i], Arr = run.Times[i + 1] });
            _conns.Sort((a, b) => a.Dep.CompareTo(b.Dep));
        }

        bool Allowed(Run run)
        {
            if (_options.ExcludedMots.Contains(run.Line.Mot))
                return false;
            if (_options.IncludedMots != null && !_options.IncludedMots.Contains(run.Line.Mot))
                return false;
            return _options.ExcludedLine == null || !Network.SameLine(run.Line, _options.ExcludedLine);
        }

        #region Search
        /// <summary>Trips departing at or after the time (arrival: arriving at or before it), in time order.</summary>
        public List<Journey> Plan(Location from, Location to, List<(Location place, int dwell)> vias, DateTime time, bool arrival, bool oneDirection, int count)
        {
            var points = new List<Location> { from };
            points.AddRange(vias.Select(v => v.place));
            points.Add(to);
            var dwell = new List<int> { 0 };
            dwell.AddRange(vias.Select(v => v.dwell));
            var result = new List<Journey>();
            var walk = vias.Count == 0 ? WalkOnly(from, to, time, arrival) : null;
            if (walk != null)
                result.Add(walk);
            var t = time;
            for (int n = 0; n < count; n++)
            {
                var j = arrival ? ChainBackward(points, dwell, t) : ChainForward(points, dwell, t);
                if (j == null)
                    break;
                // With vias, leave as late as still arrives at the same time.
                var tight = !arrival && vias.Count > 0 ? ChainBackward(points, dwell, j.Arr) : null;
                if (tight != null && tight.Dep >= j.Dep)
                    j = tight;
                if (result.All(r => r.Key != j.Key))
                    result.Add(j);
                t = arrival ? j.Arr.AddMinutes(-1) : FirstVehicleDep(j).AddMinutes(1);
            }
            if (!oneDirection && !arrival && vias.Count == 0)
            {
                var earlier = LatestBefore(from, to, time);
                if (earlier != null && result.All(r => r.Key != earlier.Key))
                    result.Add(earlier);
            }
            return result.OrderBy(j => j.Dep).ThenBy(j => j.Arr).ToList();
        }

        static DateTime FirstVehicleDep(Journey j) => j.Legs.FirstOrDefault(l => !l.IsWalk)?.Dep ?? j.Dep;

        Journey ChainForward(List<Location> points, List<int> dwell, DateTime t)
        {
            var whole = new Journey();
            for (int i = 0; i + 1 < points.Count; i++)
            {
                var j = Earliest(points[i], points[i + 1], t);
                if (j == null)
                    return null;
                j = Latest(points[i], points[i + 1], j.Arr, t) ?? j;
                whole.Legs.AddRange(j.Legs);
                t = j.Arr.AddMinutes(i + 1 < dwell.Count ? dwell[i + 1] : 0);
            }
            return whole;
        }

        /// <summary>Backward chain: each part is the latest one arriving by the time.</summary>
        Journey ChainBackward(List<Location> points, List<int> dwell, DateTime t)
        {
            var parts = new List<Journey>();
            for (int i = points.Count - 2; i >= 0; i--)
            {
                var j = Latest(points[i], points[i + 1], t, t.AddHours(-6));
                if (j == null)
                    return null;
                parts.Insert(0, j);
                t = j.Dep.AddMinutes(-dwell[i]);
            }
            var whole = new Journey();
            foreach (var part in parts)
                whole.Legs.AddRange(part.Legs);
            return whole;
        }

        /// <summary>The last trip that leaves before the time (shown when calcOneDirection is not set).</summary>
        Journey LatestBefore(Location from, Location to, DateTime before)
        {
            foreach (var leave in Candidates(from, before.AddMinutes(-1), before.AddHours(-3)))
            {
                var j = Earliest(from, to, leave);
                if (j != null && j.Dep < before)
                    return Latest(from, to, j.Arr, leave) ?? j;
            }
            return null;
        }

        /// <summary>The trip that leaves latest and still arrives by the time.</summary>
        Journey Latest(Location from, Location to, DateTime arriveBy, DateTime lowerBound)
        {
            int tries = 0;
            foreach (var leave in Candidates(from, arriveBy, lowerBound))
            {
                var j = Earliest(from, to, leave);
                if (j != null && j.Arr <= arriveBy)
                    return j;
                if (++tries > 300)
                    break;
            }
            return null;
        }

        /// <summary>Times to leave the origin so as to catch a departure at a stop within walking distance, latest first.</summary>
        IEnumerable<DateTime> Candidates(Location from, DateTime latest, DateTime earliest)
        {
            var access = _net.Access(from, _options.MaxWalkMinutes, _options.WalkSpeed).ToDictionary(a => a.stop, a => a.minutes);
            return _conns.Where(c => access.ContainsKey(c.Run.Stops[c.I]))
                .Select(c => c.Dep.AddMinutes(-access[c.Run.Stops[c.I]]))
                .Where(t => t <= latest && t >= earliest).Distinct().OrderByDescending(t => t);
        }

        Journey WalkOnly(Location from, Location to, DateTime time, bool arrival)
        {
            if (from.Stop != null && from.Stop == to.Stop)
                return null;
            int minutes = _net.WalkMinutes(Network.Distance(from.Lon, from.Lat, to.Lon, to.Lat), _options.WalkSpeed);
            if (minutes > _options.MaxWalkMinutes)
                return null;
            var dep = arrival ? time.AddMinutes(-minutes) : time;
            var j = new Journey();
            j.Legs.Add(new Leg { Origin = from, Destination = to, Dep = dep, Arr = dep.AddMinutes(minutes) });
            return j;
        }
        #endregion

        #region Connection scan
        /// <summary>
        /// Earliest arrival leaving at or after t, using at most MaxLegs vehicles; labels are kept
        /// per number of vehicles so that the bound holds exactly.
        /// </summary>
        public Journey Earliest(Location from, Location to, DateTime t)
        {
            int K = Math.Max(1, _options.MaxLegs), S = _net.Stops.Count;
            var arr = new DateTime[K + 1, S];
            var lab = new Label[K + 1, S];
            for (int k = 0; k <= K; k++)
                for (int s = 0; s < S; s++)
                    arr[k, s] = DateTime.MaxValue;
            foreach (var (stop, minutes) in _net.Access(from, _options.MaxWalkMinutes, _options.WalkSpeed))
            {
                arr[0, _index[stop]] = t.AddMinutes(minutes);
                lab[0, _index[stop]] = new Label { How = How.Origin, Minutes = minutes };
            }
            var egress = _net.Access(to, _options.MaxWalkMinutes, _options.WalkSpeed).ToDictionary(a => _index[a.stop], a => a.minutes);
            var boarded = new Dictionary<(Run, int), int>();
            var best = DateTime.MaxValue;
            int first = LowerBound(t);
            for (int c = first; c < _conns.Count; c++)
            {
                var conn = _conns[c];
                if (conn.Dep >= best)
                    break;
                int from0 = _index[conn.Run.Stops[conn.I]], to0 = _index[conn.Run.Stops[conn.I + 1]];
                for (int k = 0; k < K; k++)
                {
                    if (!boarded.TryGetValue((conn.Run, k), out int board))
                    {
                        if (arr[k, from0] == DateTime.MaxValue)
                            continue;
                        var ready = arr[k, from0].AddMinutes(lab[k, from0].How == How.Vehicle ? _options.TransferMinutes : 0);
                        if (ready > conn.Dep)
                            continue;
                        board = conn.I;
                        boarded[(conn.Run, k)] = board;
                    }
                    if (conn.Arr >= arr[k + 1, to0])
                        continue;
                    arr[k + 1, to0] = conn.Arr;
                    lab[k + 1, to0] = new Label { How = How.Vehicle, Run = conn.Run, Board = board, Alight = conn.I + 1 };
                    if (egress.TryGetValue(to0, out int e) && conn.Arr.AddMinutes(e) < best)
                        best = conn.Arr.AddMinutes(e);
                    foreach (var (s2, w) in _foot[to0])
                    {
                        var at = conn.Arr.AddMinutes(w);
                        if (at >= arr[k + 1, s2])
                            continue;
                        arr[k + 1, s2] = at;
                        lab[k + 1, s2] = new Label { How = How.Foot, FromStop = to0, Minutes = w };
                        if (egress.TryGetValue(s2, out int e2) && at.AddMinutes(e2) < best)
                            best = at.AddMinutes(e2);
                    }
                }
            }
            int bestK = -1, bestS = -1;
            var bestT = DateTime.MaxValue;
            for (int k = 1; k <= K; k++)
                foreach (var (s, e) in egress)
                    if (arr[k, s] != DateTime.MaxValue && arr[k, s].AddMinutes(e) < bestT)
                    {
                        bestT = arr[k, s].AddMinutes(e);
                        bestK = k;
                        bestS = s;
                    }
            return bestK < 0 ? null : Extract(from, to, lab, bestK, bestS, egress[bestS]);
        }

        int LowerBound(DateTime t)
        {
            int lo = 0, hi = _conns.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (_conns[mid].Dep < t) lo = mid + 1; else hi = mid;
            }
            return lo;
        }

        Journey Extract(Location from, Location to, Label[,] lab, int k, int s, int egressMinutes)
        {
            var legs = new List<Leg>();
            Location At(int i) => Network.StopLocation(_net.Stops[i]);
            int end = s;
            while (true)
            {
                var l = lab[k, s];
                if (l.How == How.Vehicle)
                {
                    legs.Insert(0, new Leg { Run = l.Run, From = l.Board, To = l.Alight, Dep = l.Run.Times[l.Board], Arr = l.Run.Times[l.Alight],
                        Origin = Network.StopLocation(l.Run.Stops[l.Board]), Destination = Network.StopLocation(l.Run.Stops[l.Alight]) });
                    s = _index[l.Run.Stops[l.Board]];
                    k--;
                }
                else if (l.How == How.Foot)
                {
                    legs.Insert(0, new Leg { Origin = At(l.FromStop), Destination = At(s), Minutes = l.Minutes });
                    s = l.FromStop;
                }
                else
                {
                    if (l.Minutes > 0)
                        legs.Insert(0, new Leg { Origin = from, Destination = At(s), Minutes = l.Minutes });
                    break;
                }
            }
            if (egressMinutes > 0)
                legs.Add(new Leg { Origin = At(end), Destination = to, Minutes = egressMinutes });
            // Walks take their times from the vehicles beside them.
            for (int i = 0; i < legs.Count; i++)
            {
                if (!legs[i].IsWalk)
                    continue;
                if (i > 0)
                {
                    legs[i].Dep = legs[i - 1].Arr.AddMinutes(legs[i - 1].Run?.Delay ?? 0);
                    legs[i].Arr = legs[i].Dep.AddMinutes(legs[i].Minutes);
                }
                else
                {
                    legs[i].Arr = legs[i + 1].Dep;
                    legs[i].Dep = legs[i].Arr.AddMinutes(-legs[i].Minutes);
                }
            }
            return new Journey { Legs = legs };
        }
        #endregion
    }
}
