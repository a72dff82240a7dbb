/*
 * Carries preset product data and a new parent product; internal setters let only this assembly
 * fill them.
 */
using System;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Args
{
    public class ProductResetEventArgs : EventArgs
    {
        public EvletroTicketingProductData PresetProductData { get; internal set; }
        public EvletroTicketingParentProduct NewProduct { get; internal set; }
    }
}
