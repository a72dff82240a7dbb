/*
 * Holds one step of a route and converts it to and from a JSON object with short fixed keys, so an
 * instruction can be stored and read back. ToJSON writes every scalar property, the attributes as
 * a nested object and each sign as an object whose type is a number. FromJSON reads the same keys
 * and falls back to 0, null or float.MaxValue where a key is missing or null. The two methods must
 * change together, because a key renamed in only one of them just loses that value on the way
 * back.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Basic
{
    /// <summary>
    /// One turn of a walk or indoor route: what to do, how far, where and which signs to follow.
    /// X is float.MaxValue while the instruction has no coordinates.
    /// </summary>
    public class TurnInstruction
    {
        public string Action { get; set; }

        public string ManAction { get; set; }

        public float Distance { get; set; }

        public int ElevUp { get; set; }

        public int ElevDown { get; set; }

        public string ImageURL { get; set; }

        public int Level { get; set; }

        public string LocationName { get; set; }

        /// <summary>
        /// float.MaxValue marks "no coordinates"; ToJSON writes it as is and FromJSON restores it
        /// when x or y is absent, so tests for a position must compare with it, not with 0.
        /// </summary>
        public float X { get; set; } = float.MaxValue;

        public float Y { get; set; } = float.MaxValue;

        /// <summary>
        /// The setter is private, so the dictionary instance is never replaced; it is filled
        /// through AddAttribute or in place.
        /// </summary>
        public Dictionary<string, string> Attributes { get; private set; } = new Dictionary<string, string>();

        public List<Sign> Signs { get; private set; } = new List<Sign>();

        /// <summary>
        /// A repeated key replaces the earlier value.
        /// </summary>
        public void AddAttribute(string key, string value)
        {
            Attributes[key] = value;
        }

        public JObject ToJSON()
        {
            JObject json = new JObject();
            // A null string property is written as a JSON null, and the string casts in FromJSON
            // read it back as null.
            json.Add("action", Action);
            json.Add("manAction", ManAction);
            json.Add("dist", Distance);
            json.Add("elevUp", ElevUp);
            json.Add("elevDown", ElevDown);
            json.Add("imgUrl", ImageURL);
            json.Add("level", Level);
            json.Add("name", LocationName);
            json.Add("x", X);
            json.Add("y", Y);

            JObject attr = new JObject();
            foreach (string key in Attributes.Keys)
            {
                attr.Add(key, Attributes[key]);
            }
            json.Add("attr", attr);

            JArray signs = new JArray();
            foreach (Sign sign in Signs)
            {
                JObject jSign = new JObject();
                // The enum goes out as its integer value and FromJSON casts it back, so reordering
                // the members of Sign.SignType changes what stored signs mean.
                jSign.Add("type", (int)sign.Type);
                jSign.Add("text", sign.Text);
                jSign.Add("url", sign.Url);
                signs.Add(jSign);
            }
            json.Add("signs", signs);
            return json;
        }

        /// <summary>
        /// Reads what ToJSON writes; missing values keep their defaults.
        /// </summary>
        public static TurnInstruction FromJSON(JObject json)
        {
            TurnInstruction ti = new TurnInstruction();
            ti.Action = (string)json["action"];
            ti.ManAction = (string)json["manAction"];
            // A missing key gives a null token, which the nullable cast turns into null and then
            // into the default 0.
            ti.Distance = (float?)json["dist"] ?? 0;
            ti.ElevUp = (int?)json["elevUp"] ?? 0;
            ti.ElevDown = (int?)json["elevDown"] ?? 0;
            ti.ImageURL = (string)json["imgUrl"];
            ti.Level = (int?)json["level"] ?? 0;
            ti.LocationName = (string)json["name"];
            ti.X = (float?)json["x"] ?? float.MaxValue;
            ti.Y = (float?)json["y"] ?? float.MaxValue;

            // When attr is absent or not an object, the attribute dictionary stays empty.
            if (json["attr"] is JObject attr)
            {
                foreach (JProperty p in attr.Properties())
                {
                    // ToString turns a non-string attribute value into its text, so such values
                    // still load as strings.
                    ti.AddAttribute(p.Name, p.Value.ToString());
                }
            }
            if (json["signs"] is JArray signs)
            {
                // Each element must be an object, as ToJSON writes them; the cast in the foreach
                // throws for any other element.
                foreach (JObject jSign in signs)
                {
                    ti.Signs.Add(new Sign
                    {
                        Type = (Sign.SignType)((int?)jSign["type"] ?? 0),
                        Text = (string)jSign["text"],
                        Url = (string)jSign["url"]
                    });
                }
            }
            return ti;
        }
    }
}
