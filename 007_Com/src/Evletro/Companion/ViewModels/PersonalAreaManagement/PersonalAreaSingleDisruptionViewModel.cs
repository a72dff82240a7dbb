/*
 * Builds the view model for one personal-area row that lists the disruption notes affecting a
 * single line. It keeps the line and its notes, derives the line image and number for binding, and
 * produces the count text and a comma-separated screen-reader string from the number of notes.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.Util;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace Evletro.Companion.ViewModels.PersonalAreaManagement
{
    public class PersonalAreaSingleDisruptionViewModel : ViewModel
    {
        public static Type TEMPLATE_TYPE = typeof(PersonalAreaSingleDisruptionViewModel);

        protected List<Note> NoteList { get; set; }

        public Line Line { get; set; }

        public ImageSource ImageSource { get { return ImageHelper.GetLineImageSource(Line.Number, Line.Net, Line.MotTypeOrCode, Line.Branch); } }

        public string LineNumber { get { if (!string.IsNullOrEmpty(Line?.Number)) return Line.Number; return ""; } }

        public virtual string CountText
        {
            get
            {
                // With the config flag on and exactly one note, the note's own header replaces the
                // generic count text; otherwise, e.g. with 3 notes, "-COUNT-" in the localized
                // template becomes "3".
                if (CompanionAppConfig.Instance.PersonalArea_ShowDisruptionMessage && Count == 1)
                {
                    return NoteList[0].Header;
                }
                return I18n.Get("PersonalArea_Disruption_TextTemplate", null).Replace("-COUNT-", Count.ToString());
            }
        }

        public int Count
        {
            get
            {
                // A null note list counts as zero disruptions rather than failing.
                if (NoteList == null)
                {
                    return 0;
                }
                return NoteList.Count;
            }
        }

        public PersonalAreaSingleDisruptionViewModel(Line line, List<Note> noteList)
        {
            Line = line;
            NoteList = noteList;
        }

        public static PersonalAreaSingleDisruptionViewModel CreateInstance(Line line, List<Note> notes)
        {
            return (PersonalAreaSingleDisruptionViewModel) Activator.CreateInstance(TEMPLATE_TYPE, line, notes);
        }

        /// <summary>
        /// Joins the transport-mode label (left out when MotTypeOrCode is -1), line number, note
        /// count, singular or plural disruption word and the button role, separated by commas, e.g.
        /// with 2 notes: mode label and number, then ",2,", the plural word, "," and the button
        /// role. A count of 0 or 1 takes the singular word.
        /// </summary>
        public string GetAccessibilityText()
        {
            StringBuilder text = new StringBuilder();
            if (Line.MotTypeOrCode != -1)
            {
                text.Append(I18n.Get("Accessibility_MOT_" + Line.MotTypeOrCode.ToString(), null));
            }
            text.Append(LineNumber);
            text.Append(",");
            text.Append(Count.ToString());
            text.Append(",");
            if (Count > 1)
            {
                text.Append(I18n.Get("Disruption_Type_Plural", null));
            }
            else
            {
                text.Append(I18n.Get("Disruption_Type_Singular", null));
            }
            text.Append(",");
            text.Append(I18n.Get("Accessibility_Role_Button", null));
            return text.ToString();
        }
    }
}
