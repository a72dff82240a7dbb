/*
 * Maps an Odv, a Line or a PartialTrip to an icon file name, loads a file name as a SkiaSharp
 * image and reports an icon's size. Each lookup receives an IImageHelperUtils, and IconNameForLine
 * takes an optional foreign key that defaults to an empty string.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Basic
{
    public interface IEvletroMapIconHelper
    {
        string IconNameForOdv(Odv odv, IImageHelperUtils imageUtils);
        string IconNameForLine(Line line, IImageHelperUtils imageUtils, string foreignKey = "");
        string IconNameForPartialTrip(PartialTrip partialTrip, IImageHelperUtils imageUtils);
        SKImage ImageForFileName(string fileName, IImageHelperUtils imageUtils);
        Com.Evletro.Common.Util.Basic.Size SizeForIcon(string iconName);
    }
}
