/*
 * Requests vehicle positions for the whole current viewport and turns each vehicle into an image
 * layer placed at its current location. The resulting layers, keyed by vehicle Id, are handed to
 * listeners through VelocLayerChanged.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Http.Veloc;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Point = Com.Evletro.Common.Util.Basic.Point;

namespace Com.Evletro.Common.Maps.Velocs
{
    public class DefaultVelocManager : VelocManager
    {
        protected override void StartVelocRequest()
        {
            // Uses the bounds stored by UpdateState unchanged.
            _velocRequest = new VelocRequest(0,null, _pointMin, _pointMax, this);
            _velocRequest.Start();
        }

        public override void OnAborted(HttpRequest request)
        {
        }

        public override void OnResponseReceived(HttpRequest request)
        {
            // Responses of older requests are ignored.
            if (request == _velocRequest)
            {
                _velocs = ((VelocRequest) request).Vehicles;
                // Without vehicles no event is raised, so listeners keep their previous layers.
                if (_velocs == null)
                {
                    return;
                }

                Dictionary<string, VelocSkiaImageLayer> velocs = new Dictionary<string, VelocSkiaImageLayer>();

                IImageHelperUtils imageHelper = DependencyService.Get<IImageHelperUtils>(DependencyFetchTarget.NewInstance);
                IEvletroMapIconHelper iconHelper = EvletroMapIconHelper.DefaultImpl;
                foreach (var v in _velocs)
                {
                    // Icon names fall back in steps: mode 3 with line "S1" tries
                    // map_veloc_3_line_s1, then map_veloc_3, and a negative mode uses
                    // map_veloc_default. The fallback name is not checked, and a null image skips
                    // the vehicle.
                    var iconName = "map_veloc_" + v.Mot + "_line_" + v.LineText?.ToLower();
                    if (!imageHelper.IconExists(iconName))
                    {
                        if (v.Mot >= 0)
                            iconName = "map_veloc_" + v.Mot;
                        else
                            iconName = "map_veloc_default";
                    }

                    var skImage = iconHelper.ImageForFileName(iconName, imageHelper);
                    if (skImage != null)
                    {
                        var location = new Point(v.CurrentLocation.CoordX, v.CurrentLocation.CoordY);
                        var iconSize = iconHelper.SizeForIcon(iconName);
                        VelocSkiaImageLayer l = VelocSkiaImageLayer.CreateInstance(skImage, location, iconSize, v);
                        velocs.AddOrReplace(l.Veloc.Id, l);
                    }
                }

                TriggerOnVelocLayerChanged(velocs);

            }
        }
    }
}
