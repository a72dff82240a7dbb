/*
 * Links a trip's tickets to products from the Evletro ticketing product list, and opens a product
 * page for a ticket. SyncAvailableProducts creates a new EvletroTicketingManager, subscribes its
 * handlers, then loads the product list. On success, HandleProductListLoaded marks matching
 * tickets purchasable and attaches product data with prefilled custom options, and then the
 * caller's success handler runs. On a ticketing error only the failure handler runs. Subclasses
 * can override HandleProductListLoaded, GetValueForCustomOptionKey and the empty
 * FillAdditionalProductData hook.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Common.Efa.EvletroTicketing.Args;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Ticketing;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Template.Page;
using System;
using System.Collections.Generic;

namespace Evletro.Companion.Efa.EvletroTicketing
{
    public class EvletroTicketingManagerHelper : ITicketingManager
    {

        /// <summary>
        /// The ticket's extension must be an EvletroTicketExtension, as HandleProductListLoaded
        /// sets it. Otherwise the cast or the ProductData read throws. The method always returns
        /// true.
        /// </summary>
        public bool ShowProduct(Ticket ticket, Trip trip = null)
        {
            EvletroLogger.d("EvletroTicketingManager - Show Product" + ticket.ToString());

            EvletroTicketingProductPage productPage = new EvletroTicketingProductPage()
            {
                PredefinedProductData = ((EvletroTicketExtension)ticket.TicketExtension).ProductData,
            };
            NavigationManager.Instance.PushAsync(productPage, false, false);
            return true;
        }

        public void SyncAvailableProducts(Trip trip, EventHandler OnProductsSynced = null, EventHandler OnProductsSyncFailed = null)
        {
            EvletroTicketingManager ticketingManager = new EvletroTicketingManager();
            // Handlers are attached before LoadProductList, so the result is caught whenever the
            // manager raises it.
            ticketingManager.OnProductListLoaded += delegate (object sender, ProductListLoadedEventArgs e)
            {
                this.HandleProductListLoaded(trip, e);
                if (OnProductsSynced != null)
                {
                    OnProductsSynced(this, e);
                }
            };
            ticketingManager.OnTicketingError += delegate (object sender, EvletroTicketingError e)
            {
                if (OnProductsSyncFailed != null)
                {
                    OnProductsSyncFailed(this, new EventArgs());
                }
            };
            ticketingManager.LoadProductList(false, null, null);
        }

        protected virtual void HandleProductListLoaded(Trip trip, ProductListLoadedEventArgs e)
        {
            // Products are keyed by EfaId, falling back to SKU when EfaId is null, and tickets are
            // matched by Uid against these keys. A null e leaves the map empty, so no ticket
            // becomes purchasable.
            Dictionary<string, EvletroTicketingChildProduct> allProductsByUid = new Dictionary<string, EvletroTicketingChildProduct>();
            if (e != null)
            {
                foreach (KeyValuePair<EvletroTicketingProductCategory, List<EvletroTicketingParentProduct>> keyValuePair in e.ProductsByCategory)
                {
                    foreach (EvletroTicketingParentProduct parentProduct in keyValuePair.Value)
                    {
                        foreach (EvletroTicketingChildProduct childProduct in parentProduct.ChildProducts)
                        {
                            allProductsByUid.AddOrReplace((childProduct.EfaId != null) ? childProduct.EfaId : childProduct.SKU, childProduct);
                        }
                    }
                }
            }

            // Tickets that do not match are left unchanged; their Purchasable flag is not reset to
            // false.
            foreach (Ticket ticket in trip.Tickets)
            {
                if (ticket.Uid != null)
                {
                    List<string> allowedNetworks = AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_Purchasable_NetworkWhiteList;
 
                    // A null whitelist allows every network, while an empty list allows none.
                    if (allProductsByUid.ContainsKey(ticket.Uid) && (allowedNetworks == null || allowedNetworks.Contains(ticket.TrafficNetworkId)))
                    {
                        ticket.Purchasable = true;

                        EvletroTicketingChildProduct childProduct = allProductsByUid[ticket.Uid];
                        EvletroTicketExtension extension = new EvletroTicketExtension();
                        EvletroTicketingProductData productData = new EvletroTicketingProductData
                        {
                            PurchaseSource = new PurchasedFromValues?(PurchasedFromValues.Journeyplanner)
                        };
                        extension.ProductData = productData;
                        ticket.TicketExtension = extension;
                        productData.ChildProduct = childProduct;

                        Dictionary<EvletroTicketingCustomOption, string> customOptions = new Dictionary<EvletroTicketingCustomOption, string>();
                        List<EvletroTicketingCustomOption> allCustomOptions = new List<EvletroTicketingCustomOption>();

                        // Options are gathered in this order: parent required, child required,
                        // parent optional, child optional. An option found in several lists is
                        // evaluated once per occurrence.
                        allCustomOptions.AddRange(childProduct.ParentProduct.RequiredCustomOptions);
                        allCustomOptions.AddRange(childProduct.RequiredCustomOptions);
                        allCustomOptions.AddRange(childProduct.ParentProduct.OptionalCustomOptions);
                        allCustomOptions.AddRange(childProduct.OptionalCustomOptions);


                        foreach (EvletroTicketingCustomOption customOption in allCustomOptions)
                        {
                            // Each call gets its own copy of the list, so an override that changes
                            // it cannot break the running foreach. Null values are skipped, which
                            // leaves those options out.
                            string value = GetValueForCustomOptionKey(customOption.Name, childProduct, ticket, trip, new List<EvletroTicketingCustomOption>(allCustomOptions));
                            if (value != null)
                            {
                                customOptions.AddOrReplace(customOption, value);
                            }
                        }
                        productData.CustomOptions = customOptions;

                        FillAdditionalProductData(productData, ticket, trip);
                    }
                }
            }
        }

        protected virtual void FillAdditionalProductData(EvletroTicketingProductData productData, Ticket ticket, Trip trip) { }

        /// <summary>
        /// Keys are compared case-insensitively, and unknown keys, zoneVia, and empty tariff zones
        /// return null. For originStop, place "Town", name "Main St" and id "1000" give "Town#Main
        /// St#1000".
        /// </summary>
        protected virtual string GetValueForCustomOptionKey(string key, EvletroTicketingChildProduct childProduct, Ticket ticket, Trip trip, List<EvletroTicketingCustomOption> allCustomOptions = null)
        {
            if ("originStop".Equals(key, StringComparison.OrdinalIgnoreCase) || "jp_originStop".Equals(key, StringComparison.OrdinalIgnoreCase))
            {
                Odv firstPTStop = trip.FirstPublicTransportStop;
                return firstPTStop.PlaceName + "#" + firstPTStop.Name + "#" + firstPTStop.Id;
            }

            if ("zoneFrom".Equals(key, StringComparison.OrdinalIgnoreCase))
            {
                if (trip.TariffZones.Count > 0)
                {
                    // TariffZones is copied into a list to read its first or last entry by index.
                    List<string> temporaryTariffZones = new List<string>(trip.TariffZones);
                    return temporaryTariffZones[0];
                }
            } else if ("zoneTo".Equals(key, StringComparison.OrdinalIgnoreCase))
            {
                if (trip.TariffZones.Count > 0)
                {
                    List<string> temporaryTariffZones = new List<string>(trip.TariffZones);
                    return temporaryTariffZones[temporaryTariffZones.Count - 1];
                }
            } else if ("zoneVia".Equals(key, StringComparison.OrdinalIgnoreCase))
            {
            } else if ("validFrom".Equals(key, StringComparison.OrdinalIgnoreCase))
            {

                // A null ValidityLimit makes the comparison false. The departure milliseconds
                // become ticks, are read as local time in the configured ticketing zone, are
                // converted to UTC and are formatted in the ticketing system's format.
                if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_AllowVariableValidFrom || (childProduct.ParentProduct.ValidityLimit?.MaxDaysInFuture > 0))
                    return TimeZoneInfo.ConvertTimeToUtc(new DateTime(trip.PlannedDepartureStamp * TimeSpan.TicksPerMillisecond), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone).ToString(EvletroTicketingManager.GetTicketingSystemDateTimeFormat());
            }

            return null;
        }

        public void ShowProductList()
        {
        }
    }
}
