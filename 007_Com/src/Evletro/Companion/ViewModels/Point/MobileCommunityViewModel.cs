/*
 * Wraps one mobile-community Report for display, turning it into a point name, a one-line
 * description and a fixed icon. Each property reads the Report on every access, and a null Report
 * or empty stop or line list yields empty text instead of failing.
 */
using System;
using System.Text;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;
using Evletro.Companion.Util;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Helpers;

namespace Evletro.Companion.ViewModels.Point
{
    public class MobileCommunityViewModel: ViewModel
    {
        public static Type TEMPLATE_TYPE = typeof(MobileCommunityViewModel);

        public static MobileCommunityViewModel CreateInstance(Report report)
        {
            return (MobileCommunityViewModel)Activator.CreateInstance(TEMPLATE_TYPE, report);
        }

        public MobileCommunityViewModel(Report report)
        {
            Report = report;
        }

        public Report Report { get; set; }

        public virtual string PointName
        {
            get
            {
                if(Report == null)
                {
                    return "";
                }
                // Only the first stop's name is shown; further stops are ignored.
                if(Report.Stops != null && Report.Stops.Count > 0)
                {
                    return Report.Stops[0].Name;
                }
                return "";
            }
        }

        public virtual string Description
        {
            get
            {
                if (Report == null)
                {
                    return "";
                }
                StringBuilder builder = new StringBuilder();
                // Only the first line is used: its name, or its number when the name is empty,
                // then its destination after a space, then ": ". For example an empty name, number
                // "12" and destination "Centre" give "12 Centre: " followed by the report's
                // description.
                if(Report.Lines != null && Report.Lines.Count > 0)
                {
                    builder.Append(!string.IsNullOrEmpty(Report.Lines[0].Name) ? Report.Lines[0].Name : Report.Lines[0].Number);
                    builder.Append(!string.IsNullOrEmpty(Report.Lines[0].DestinationText) ? (" " + Report.Lines[0].DestinationText) : "");
                    builder.Append(": ");
                }
                // Without any lines the description is just the report's own text.
                builder.Append(Report.ViewDescription);
                return builder.ToString();
            }
        }

        public ImageSource IconSource {
            get {
                return ImageHelper.GetImageSource("mobile_community", false);
            }
        }
    }
}
