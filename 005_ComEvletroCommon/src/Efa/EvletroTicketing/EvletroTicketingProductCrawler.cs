using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;

namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    /// <summary>
    /// Narrows a product's child products step by step, one configurable option at a time.
    /// </summary>
    public static class EvletroTicketingProductCrawler
    {
        /// <summary>
        /// The children whose option key has the value, without the excluded ones.
        /// </summary>
        public static List<EvletroTicketingChildProduct> CrawlConfigurableOptions(List<EvletroTicketingChildProduct> childProducts, string key, string value, List<EvletroTicketingChildProduct> excludedProducts)
        {
            return childProducts
                .Where(child => child.ConfigurableOptions.TryGetValue(key, out EvletroTicketingConfigurableOption childOption) && childOption.Value == value)
                .Where(child => excludedProducts == null || !excludedProducts.Contains(child))
                .ToList();
        }

        /// <summary>
        /// The values the children offer for the option key, each once, in the children's order.
        /// </summary>
        public static List<EvletroTicketingConfigurableOption> FindConfigurableOptions(List<EvletroTicketingChildProduct> childProducts, string key)
        {
            List<EvletroTicketingConfigurableOption> options = new List<EvletroTicketingConfigurableOption>();
            foreach (EvletroTicketingChildProduct child in childProducts)
            {
                if (child.ConfigurableOptions.TryGetValue(key, out EvletroTicketingConfigurableOption option))
                {
                    if (!options.Contains(option))
                    {
                        options.Add(option);
                    }
                }
            }
            return options;
        }
    }
}
