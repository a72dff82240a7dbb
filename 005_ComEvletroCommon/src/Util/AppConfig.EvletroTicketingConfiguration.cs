/*
 * Groups the ticket shop's server addresses, API version, time zone, list limits and display
 * switches as public fields with defaults. AppConfig holds one instance of it in
 * EvletroTicketingConfig, and the class has no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util
{
    public abstract partial class AppConfig
    {
        /// <summary>
        /// Server and display settings of the ticket shop.
        /// </summary>
        public class EvletroTicketingConfiguration
        {
            /// <summary>
            /// The three choices for when the balance overview is shown;
            /// EvletroTicketing_BalanceDisplayType at the end of the class picks one.
            /// </summary>
            public enum BalanceDisplayType
            {
                BALANCE_OVERVIEW,
                BALANCE_OVERVIEW_ON_EMPTY_ORDERLIST,
                BALANCE_OVERVIEW_NEVER
            }

            public string EvletroTicketing_BaseUrl;
            public string EvletroTicketing_VU_System;
            public string EvletroTicketing_API_Version = "v1";
            public string EvletroTicketing_AGBUrl;
            /// <summary>
            /// Starts as UTC and stays UTC until a brand assigns another zone.
            /// </summary>
            public TimeZoneInfo EvletroTicketing_SystemTimeZone = TimeZoneInfo.Utc;
            /// <summary>
            /// Which ticket holder fields are asked for, e.g. "TITLE", "NAME", "BIRTHDATE".
            /// </summary>
            public List<string> EvletroTicketing_TicketHolderSelection = new List<string>();
            public List<string> EvletroTicketing_WebViewWhitelistForExternalLinks = new List<string>();
            /// <summary>
            /// Unlike the other lists here, it has no initializer, so it stays null until a brand
            /// assigns it.
            /// </summary>
            public List<string> EvletroTicketing_Purchasable_NetworkWhiteList;
            public int EvletroTicketing_ListOrders_Limit = 20;
            public int EvletroTicketing_MaxIdleTimeOnConfirmationPage = 10;
            public bool EvletroTicketing_UseStopZoneRequest;
            public bool EvletroTicketing_ShowRequiredCreditValue;
            public bool EvletroTicketing_ShowSubscriptions;
            public bool EvletroTicketing_AllowVariableValidFrom;
            public bool Enable_TransferableTIckets;
            public BalanceDisplayType EvletroTicketing_BalanceDisplayType = BalanceDisplayType.BALANCE_OVERVIEW;
        }
    }
}
