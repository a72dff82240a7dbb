/*
 * Named product category whose equality and hash code depend only on Name, so two instances with
 * the same name but different descriptions are equal; Name must be non-null for both.
 */
using System;



namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
	public class EvletroTicketingProductCategory
	{

		/// <summary>
		/// Fills the localized template's -name- and -description- placeholders; a null description
		/// becomes an empty string.
		/// </summary>
		public string AccessibilityText { get { return I18n.I18n.Get("Accessibility_Ticketing_CategoryTemplate").Replace("-name-", this._name).Replace("-description-", this._description != null ? this._description : ""); } }
		public string Name { get { return _name; } }
		public string Description { get { return _description; } }

		private readonly String _name;
		private readonly String _description;

		public EvletroTicketingProductCategory(string name, string description)
		{
			this._name = name;
			this._description = description;
		}

		public override bool Equals(object o)
		{
			if (o == null || !(o is EvletroTicketingProductCategory))
			{
				return false;
			}

			EvletroTicketingProductCategory that = (EvletroTicketingProductCategory)o;

			return (this.Name.Equals(that.Name));
		}

		public override int GetHashCode()
		{
			return 13 + 13 * this.Name.GetHashCode();
		}
	}
}
