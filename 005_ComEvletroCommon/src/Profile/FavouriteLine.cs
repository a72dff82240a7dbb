/*
 * Line subtype for a user's favourite lines, adding a serialized label and pinned flag. A
 * constructor takes any Line and carries over its properties, so plain lines can become
 * favourites.
 */
using Com.Evletro.Common.Efa.Basic;
using System.Runtime.Serialization;

namespace Com.Evletro.Common.Profile
{
    [DataContract]
    public class FavouriteLine : Line
    {
        public FavouriteLine()
        {
        }

        /// <summary>
        /// Copies the listed Line properties one by one; a property added to Line later is not
        /// carried over unless it is added here too.
        /// </summary>
        public FavouriteLine(Line line)
        {
            this.Branch = line.Branch;
            this.Description = line.Description;
            this.DestinationText = line.DestinationText;
            this.Direction = line.Direction;
            this.Extension = line.Extension;
            this.Id = line.Id;
            this.MotCode = line.MotCode;
            this.MotType = line.MotType;
            this.Name = line.Name;
            this.Net = line.Net;
            this.Number = line.Number;
            this.Project = line.Project;
            this.Valid = line.Valid;
            this.ValidFrom = line.ValidFrom;
            this.ValidTo = line.ValidTo;
            this.Tags = line.Tags;
            this.SpTr = line.SpTr;

            // The label comes across only when the source is already a FavouriteLine; IsPinned is
            // never copied and starts false.
            if (line is FavouriteLine)
            {
                this.Label = ((FavouriteLine)line).Label;
            }
        }

        private bool _isPinned;

        [DataMember]
        public bool IsPinned
        {
            get { return _isPinned; }
            set { _isPinned = value; }
        }

        private string _label;

        [DataMember]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <summary>
        /// Same as EqualsForEfa. Added for easier copy-pasting in older projects.
        /// </summary>
        /// <param name="newLine"></param>
        /// <returns></returns>
        public bool EqualsForEFA(Line newLine)
        {
            // Forwards to the base class's EqualsForEfa, so both spellings give the same answer.
            return EqualsForEfa(newLine);
        }
    }
}
