namespace Com.Evletro.Common.Efa.Views
{
	/// <summary>
	/// Range of legs covered by one ticket, as read by GetTicketIdentifiersValidForTheWholeTrip.
	/// </summary>
	public struct ValidityPair
	{
		public int FromPr { get; set; }
		public int ToPr { get; set; }
	}
}
