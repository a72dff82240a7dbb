using System.Text.RegularExpressions;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Util;
using static Com.Evletro.Common.Efa.Basic.Odv;

namespace ElbeZa.ModeSharing
{
    /// <summary>
    /// Reads the bike a QR code names: the sharing operator's bikes are named "B-" and their
    /// number, e.g. B-21, which the code holds alone or as the last part of a link.
    /// </summary>
    public class TELVILIAModeSharingQRCodeVehicleIDExtractor : ModeSharingQRCodeVehicleIDExtractor
    {
        private static readonly Regex VehicleIdPattern = new Regex(@"(?:^|/)(B-\d+)$");

        public override bool ExtractIdFromUrl(string url, out Vehicle vehicle)
        {
            Match match = VehicleIdPattern.Match((url ?? "").Trim());
            if (!match.Success)
            {
                vehicle = null;
                return false;
            }

            vehicle = new Vehicle
            {
                Id = match.Groups[1].Value,
                OperatorId = AppConfig.Instance.ModeSharingBookingConfig.OperatorID,
                VehicleType = "bike",
            };
            return true;
        }
    }
}
