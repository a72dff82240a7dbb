using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using System;
using System.Web;
using Xamarin.Forms;

namespace Com.Evletro.Common.Maps
{
	public class CopyrightView : Label
	{

		public static Type TEMPLATE_TYPE = typeof(CopyrightView);

		/// <summary>
		/// Builds whatever TEMPLATE_TYPE holds, so a subclass type set there replaces the view
		/// wherever this is used; that type needs a parameterless constructor.
		/// </summary>
		public static CopyrightView CreateInstance()
        {
            return (CopyrightView)Activator.CreateInstance(TEMPLATE_TYPE);
		}

		public CopyrightView()
		{
			InitLayout();
			this.SetAutomationProperties("View.Copyright");
		}

		protected virtual void InitLayout()
		{
			this.HorizontalTextAlignment = TextAlignment.End;
			this.FontSize = 10;
			this.Margin = Views.EvletroThickness.Thickness(5);
		}

		public void LoadCopyrightHtml(string html)
		{
			this.FormattedText = Html.GenerateFormattedString(HttpUtility.HtmlDecode(html));
		}

	}

}
