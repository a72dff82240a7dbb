/*
 * Wraps a credit product as a shopping-cart entry and renders it two ways: ToString builds a
 * one-line debug text from the product's SKU, price and credit info, while ToJSON builds the
 * payload object with the charge SKU, price and quantity. Both read the custom options held by the
 * base class and emit them only when at least one exists, so an empty option set adds nothing to
 * either output.
 */
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Newtonsoft.Json.Linq;
using System.Text;


namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    /// <summary>
    /// Represents an item of the shopping cart.
    /// </summary>
    public class EvletroTicketingCreditShoppingCartItem : EvletroTicketingShoppingCartItem
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="creditProduct">Product to be added as shopping cart item.</param>
        public EvletroTicketingCreditShoppingCartItem(AbstractEvletroTicketingProduct creditProduct)
        {
            // The product is kept for the item's whole lifetime; ToString and ToJSON both
            // dereference it and its CreditProductInfo, so a null product makes either of them
            // throw.
            _creditProduct = creditProduct;
        }

        private readonly AbstractEvletroTicketingProduct _creditProduct;

        /// <summary>
        /// Identifier of the shopping cart item.
        /// </summary>
        public string ID { get; set; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("EvletroTicketingCreditShoppingCartItem(");
            builder.Append("sku=");
            builder.Append(_creditProduct.SKU);
            builder.Append(";");
            builder.Append("price=");
            builder.Append(_creditProduct.Price);
            builder.Append(";");
            builder.Append("numCreditsToAdd=");
            builder.Append(_creditProduct.CreditProductInfo.NumberOfCreditsToAdd);
            builder.Append("chargeSKU=");
            builder.Append(_creditProduct.CreditProductInfo.ChargeSKU);
            // Options are appended as {key,value} pairs with no separator between pairs, so two
            // options a=1 and b=2 give customoptions=[{a,1}{b,2}].
            if (_customOptions.Count > 0)
            {
                builder.Append(";");
                builder.Append("customoptions=[");
                foreach (string key in _customOptions.Keys)
                {
                    builder.Append("{");
                    builder.Append(key);
                    builder.Append(",");
                    builder.Append(_customOptions[key]);
                    builder.Append("}");
                }
                builder.Append("]");
            }
            builder.Append(")");
            return builder.ToString();
        }

        public override JObject ToJSON()
        {
            JObject result = new JObject();

            // The sku field carries the credit info's ChargeSKU, not the product's own SKU that
            // ToString shows.
            result.Add("sku", _creditProduct.CreditProductInfo.ChargeSKU);
            result.Add("brutto_price", _creditProduct.Price);
            result.Add("qty", Quantity);

            // Name is written only when it is non-empty, whereas ID is written whenever it is
            // non-null, so an empty ID still appears in the output.
            if (!string.IsNullOrEmpty(Name))
            {
                result.Add("name", Name);
            }
            if (ID != null)
            {
                result.Add("id", ID);
            }

            if (_customOptions.Count > 0)
            {
                JArray arr = new JArray();

                foreach (string key in _customOptions.Keys)
                {
                    JObject customOption = new JObject();
                    customOption.Add("key", key);
                    customOption.Add("value", _customOptions[key]);

                    arr.Add(customOption);
                }

                result.Add("custom_options", arr);
            }

            return result;
        }
    }
}
