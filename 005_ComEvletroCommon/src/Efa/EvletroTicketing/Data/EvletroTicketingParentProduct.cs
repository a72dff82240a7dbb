/*
 * Immutable catalog product that adds category, provider, visibility and subscription flags, a
 * validity limit, child products, configurable options and their descriptors to the shared fields
 * handled by AbstractEvletroTicketingProduct. The constructor forwards the common arguments to the
 * base class and keeps the rest in readonly fields. Collections are exposed only through read-only
 * wrappers, so callers cannot add or remove entries through this object. ToString gives a short
 * debug form with name, category and visibility.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;


namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{

	public class EvletroTicketingParentProduct : AbstractEvletroTicketingProduct
	{

		public int AboTicket { get { return _aboTicket; } }
		public EvletroTicketingProductCategory Category { get { return _category; } }
		public ReadOnlyCollection<EvletroTicketingChildProduct> ChildProducts { get { return _childProducts; } }
		public ReadOnlyCollection<EvletroTicketingConfigurableOption> ConfigurableOptions { get { return _configurableOptions; } }
		public ReadOnlyDictionary<EvletroTicketingConfigurableOption, IEvletroTicketingDescriptor> Descriptors { get { return _descriptors; } }
		public string Provider { get { return _provider; } }
		public UserValiditySettingLimit ValidityLimit { get { return _validitySetting; } }
		public bool IsFakeCatalogProduct { get { return _isFakeCatalogProduct; } }
		public bool IsSubscriptionTicket { get { return _isSubscriptionTicket; } }
		public bool IsTransferable { get { return _isTransferable; } }
		public bool IsVisibleInProductList { get { return _isVisibleInProductList; } }

		private readonly EvletroTicketingProductCategory _category;
		private readonly ReadOnlyCollection<EvletroTicketingChildProduct> _childProducts;
		private readonly ReadOnlyCollection<EvletroTicketingConfigurableOption> _configurableOptions;
		private readonly ReadOnlyDictionary<EvletroTicketingConfigurableOption, IEvletroTicketingDescriptor> _descriptors;
		private readonly bool _isFakeCatalogProduct;
		private readonly bool _isSubscriptionTicket;
		private readonly bool _isTransferable;
		private readonly bool _isVisibleInProductList;
		private readonly string _provider;
		private readonly UserValiditySettingLimit _validitySetting;
		private readonly int _aboTicket;

		/// <summary>
		/// onlyFromJourneyPlanner, the optional and required custom options, credit info, validity
		/// dates, format and period go only to the base constructor; this class stores none of them
		/// itself.
		/// </summary>
		public EvletroTicketingParentProduct(
			string sku, string efaId, String name, String shortDescription, String description,
			float price, String provider,
			bool isVisibleInProductList, bool onlyFromJourneyPlanner, bool isTransferable, bool isSubscriptionTicket, bool isFakeCatalogProduct,
			AbstractEvletroTicketingProduct.UserValiditySettingLimit validitySetting,
			AbstractEvletroTicketingProduct.TicketValidityPeriod validityPeriod,
			List<EvletroTicketingCustomOption> optionalCustomOptions, List <EvletroTicketingCustomOption> requiredCustomOptions,
			List<EvletroTicketingConfigurableOption> configurableOptions, Dictionary<EvletroTicketingConfigurableOption,
			IEvletroTicketingDescriptor> descriptors,
			EvletroTicketingProductCategory category, List<EvletroTicketingChildProduct> childProducts,
			EvletroTicketingCreditProductInfo creditProductInfo,
			DateTime? productValidFrom, DateTime? productValidUntil, string validityFormat,
			int aboTicket
		) : base (
			sku, efaId, name, shortDescription, description, price, onlyFromJourneyPlanner, optionalCustomOptions, requiredCustomOptions,
			creditProductInfo,
			productValidFrom, productValidUntil,
			validityFormat,
			validityPeriod
		) {
			this._aboTicket = aboTicket;
			this._category = category;
			this._isFakeCatalogProduct = isFakeCatalogProduct;
			this._isSubscriptionTicket = isSubscriptionTicket;
			this._isTransferable = isTransferable;
			this._isVisibleInProductList = isVisibleInProductList;
			this._validitySetting = validitySetting;
			this._provider = provider;
			// The wrappers sit over the caller's lists rather than over copies, so later changes
			// to those lists show through ChildProducts and ConfigurableOptions; unlike
			// descriptors, both lists are wrapped without a null check, so callers must pass
			// lists, even empty ones.
			this._childProducts = new ReadOnlyCollection<EvletroTicketingChildProduct>(childProducts);
			this._configurableOptions = new ReadOnlyCollection<EvletroTicketingConfigurableOption>(configurableOptions);
			// descriptors alone may be null, in which case Descriptors returns null instead of an
			// empty dictionary, and readers must test for that.
			if (descriptors != null) {
				this._descriptors = new ReadOnlyDictionary<EvletroTicketingConfigurableOption, IEvletroTicketingDescriptor>(descriptors);
			} else {
				this._descriptors = null;
			}
		}

		/// <summary>
		/// With name "Day", category "City" and visible true this yields
		/// EvletroTicketingParentProduct(name=Day; (category=City; (isVisible=True; ); Category
		/// must be non-null, since its Name is read.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("EvletroTicketingParentProduct");
			sb.Append("(name=");
			sb.Append(this.Name);
			sb.Append("; ");

			sb.Append("(category=");
			sb.Append(this.Category.Name);
			sb.Append("; ");

			sb.Append("(isVisible=");
			sb.Append(this.IsVisibleInProductList);
			sb.Append("; ");
			sb.Append(")");
			return sb.ToString();
		}
	}
}
