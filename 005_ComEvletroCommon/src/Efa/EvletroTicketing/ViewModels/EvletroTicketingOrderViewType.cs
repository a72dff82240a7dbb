/*
 * Three order view kinds, header, order and balance, numbered 0 to 2.
 */
using Com.Evletro.Common.Efa.EvletroTicketing.Data;

namespace Com.Evletro.Common.Efa.EvletroTicketing.ViewModels
{
    public enum EvletroTicketingOrderViewType
    {
        HeaderView, OrderView, BalanceView
    };
}
