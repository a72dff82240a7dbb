/*
 * Keeps the text of the last element whose path ends in /ttb/dl/ur as FileURL. EndsWith matches
 * that tail at any depth, and FileURL stays null when no such element appears.
 */
namespace Com.Evletro.Common.Efa.Http.Timetable
{
    public class TimetableResponseHandler : AbstractEFAResponseHandler
    {
        public string FileURL { get; private set; }
        public override string Name
        {
            get
            {
                return "TimetableResponseHandler";
            }
        }
        protected override void EndElement(string localName, string qName)
        {
            if (_currentPath.EndsWith("/ttb/dl/ur"))
            {
                FileURL = _innerText;
            }
            base.EndElement(localName, qName);
        }
    }
}
