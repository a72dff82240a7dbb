/*
 * Holds one child product chosen for purchase, with the buyer's custom option values keyed by
 * option name. It checks which required options are still empty and turns the item into the JSON
 * object that an order sends. Price, the subscription value and the journey-planner restriction
 * are read through the child product and its parent, giving 0 or false when either is missing.
 * Copy gives a new item with its own option dictionary, so edits to the copy don't reach the
 * original.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    /// <summary>
    /// A child product in the shopping cart with the custom option values the buyer gave.
    /// </summary>
    public class EvletroTicketingShoppingCartItem
    {
        /// <summary>
        /// Custom option name to value.
        /// </summary>
        protected Dictionary<string, string> _customOptions = new Dictionary<string, string>();

        public EvletroTicketingChildProduct ChildProduct { get; private set; }

        public string Name { get; set; }

        public int Quantity { get; set; } = 1;

        public float Price
        {
            get { return ChildProduct != null ? ChildProduct.Price : 0; }
        }

        public int AboTicket
        {
            get { return ChildProduct?.ParentProduct != null ? ChildProduct.ParentProduct.AboTicket : 0; }
        }

        public bool IsOnlyFromJourneyPlanner
        {
            // True if either the child or its parent is marked, so a flag set on the parent alone
            // restricts every child.
            get { return ChildProduct != null && (ChildProduct.IsOnlyFromJourneyPlanner || (ChildProduct.ParentProduct != null && ChildProduct.ParentProduct.IsOnlyFromJourneyPlanner)); }
        }

        public Dictionary<string, string> CustomOptions
        {
            // Returns the item's own dictionary, so a caller's changes alter the item directly.
            get { return _customOptions; }
        }

        /// <summary>
        /// The values keyed by the product's custom option objects; values of names the product
        /// doesn't know are left out.
        /// </summary>
        public IEnumerable<KeyValuePair<EvletroTicketingCustomOption, string>> CustomOptionsWithObjectKey
        {
            get
            {
                foreach (KeyValuePair<string, string> pair in _customOptions)
                {
                    // Names are matched through the child product; with no product every entry is
                    // skipped and the sequence is empty.
                    EvletroTicketingCustomOption option = ChildProduct?.GetCustomOption(pair.Key);
                    if (option != null)
                    {
                        yield return new KeyValuePair<EvletroTicketingCustomOption, string>(option, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Only subclasses can call this; it leaves ChildProduct and Name null.
        /// </summary>
        protected EvletroTicketingShoppingCartItem()
        {
        }

        public EvletroTicketingShoppingCartItem(EvletroTicketingChildProduct childProduct)
        {
            ChildProduct = childProduct;
            // Name starts as the product's name and may be changed later; ToJSON sends it only
            // when it is not empty.
            Name = childProduct?.Name;
        }

        /// <summary>
        /// Sets the value; a second call for the same option replaces it.
        /// </summary>
        public void AddCustomOption(string name, string value)
        {
            _customOptions[name] = value;
        }

        public void RemoveCustomOption(string name)
        {
            _customOptions.Remove(name);
        }

        /// <summary>
        /// Names of the required custom options that have no value yet.
        /// </summary>
        public List<string> GetMissingCustomOptions()
        {
            if (ChildProduct == null)
            {
                return new List<string>();
            }
            // An option counts as missing when it has no entry or an empty value, so
            // AddCustomOption(name, "") still leaves it missing.
            return ChildProduct.RequiredCustomOptions
                .Where(co => !_customOptions.ContainsKey(co.Name) || string.IsNullOrEmpty(_customOptions[co.Name]))
                .Select(co => co.Name)
                .ToList();
        }

        public bool IsReadyToPurchase()
        {
            // The product is checked here because GetMissingCustomOptions returns an empty list
            // when there is none.
            return ChildProduct != null && GetMissingCustomOptions().Count == 0;
        }

        public EvletroTicketingShoppingCartItem Copy()
        {
            EvletroTicketingShoppingCartItem copy = new EvletroTicketingShoppingCartItem(ChildProduct)
            {
                Name = Name,
                Quantity = Quantity
            };
            foreach (KeyValuePair<string, string> pair in _customOptions)
            {
                // Entries go one by one into the copy's own dictionary, while the child product
                // object itself is shared by both items.
                copy._customOptions[pair.Key] = pair.Value;
            }
            return copy;
        }

        /// <summary>
        /// The item as the shop's order takes it: sku, price, quantity and the custom options as
        /// {key, value} pairs.
        /// </summary>
        public virtual JObject ToJSON()
        {
            JObject result = new JObject();
            // Requires ChildProduct, because its SKU and price are read directly.
            result.Add("sku", ChildProduct.SKU);
            // brutto_price is the child product's unit price; it is not multiplied by qty.
            result.Add("brutto_price", ChildProduct.Price);
            result.Add("qty", Quantity);
            if (!string.IsNullOrEmpty(Name))
            {
                result.Add("name", Name);
            }
            if (_customOptions.Count > 0)
            {
                // For example, options {zone: "A"} give "custom_options": [{"key": "zone",
                // "value": "A"}]; the key is left out entirely when there are no options.
                JArray array = new JArray();
                foreach (KeyValuePair<string, string> pair in _customOptions)
                {
                    array.Add(new JObject { { "key", pair.Key }, { "value", pair.Value } });
                }
                result.Add("custom_options", array);
            }
            return result;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("EvletroTicketingShoppingCartItem(");
            builder.Append("sku=").Append(ChildProduct?.SKU);
            foreach (KeyValuePair<string, string> pair in _customOptions)
            {
                builder.Append(";").Append(pair.Key).Append("=").Append(pair.Value);
            }
            return builder.Append(")").ToString();
        }
    }
}
