/*
 * Holds a payment-provider URL and a Base64 payload, and GetHTMLStringFromPSPData decodes that
 * payload into text.
 */
using System;
using System.IO;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{

	public class EvletroTicketingPSD2Data
	{

		private readonly string _pspUrl;
		private readonly string _pspData;

		public string PSPUrl { get { return this._pspUrl; } }
		public string PSPData { get { return this._pspData; } }


		public EvletroTicketingPSD2Data(string pspUrl, string pspData)
		{
			this._pspUrl = pspUrl;
			this._pspData = pspData;
		}

		/// <summary>
		/// Returns null when no payload is set; otherwise the Base64 bytes are read through a
		/// StreamReader, which detects a byte order mark and else reads UTF-8, and malformed Base64
		/// throws FormatException from Convert.
		/// </summary>
		public string GetHTMLStringFromPSPData()
		{
			if (PSPData == null) return null;

			var decodedBytes = Convert.FromBase64String(this.PSPData);
			var memoryStream = new MemoryStream(decodedBytes);

			using (memoryStream)
			{
				var textStreamReader = new StreamReader(memoryStream);
				using (textStreamReader)
				{
					return textStreamReader.ReadToEnd();
				}
			}
		}
	}
}
