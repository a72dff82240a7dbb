using System;
using System.IO;
using SkiaSharp;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// The side menu's drag-and-drop, feedback and server-selection entries on the started app:
    /// the brand's journey planner is chosen and searches go on working; on the drag-and-drop page
    /// a favourite gets its icon from a photo the gallery hands back, cut on the cropping page, and
    /// two favourites dragged onto each other in edit mode swap places for good.
    /// </summary>
    public class DragAndDropTests
    {
        [Fact]
        public void FavouriteIconFromAPhotoAndReorder()
        {
            string photo = Path.Combine(Path.GetTempPath(), "evletro-gallery-" + Guid.NewGuid() + ".png");
            using (var bitmap = new SKBitmap(200, 150))
            {
                bitmap.Erase(SKColors.Teal);
                File.WriteAllBytes(photo, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            Environment.SetEnvironmentVariable("EVLETRO_GALLERY_IMAGE", photo);
            string screen;
            try
            {
                screen = RunHost("menu", "tap Sidebar_ServerSelection", "", "tap 2", "tap 1", "", "menu", "tap Sidebar_DragAndDrop", "",
                    "tap 18", "", "type 2 Arbeit", "type 5 Messe", "", "tap row: Messe", "tap 3", "tap IconSelectorView_OpenGallery", "", "tap Save", "", "tap Done", "",
                    "tap 17", "", "type 2 Stadt", "type 5 Altmarkt", "", "tap row: Altmarkt", "tap Done", "",
                    "tap 18", "drag 3 4", "", "tap 20", "back", "", "menu", "tap Sidebar_DragAndDrop", "", "quit");
            }
            finally
            {
                Environment.SetEnvironmentVariable("EVLETRO_GALLERY_IMAGE", null);
                File.Delete(photo);
            }

            Assert.DoesNotContain("[crash]", screen);
            string menu = screen.Substring(screen.IndexOf("[MasterPage]"));
            Assert.Contains("Sidebar_DragAndDrop\n", menu);
            Assert.Contains("Sidebar_Feedback\n", menu);
            Assert.Contains("Sidebar_ServerSelection\n", menu);
            Assert.Contains("[dialog over ServerSelectionPage]\n  1  DefaultEFALabel\n", screen);
            Assert.Contains("[ImageCroppingPage]", screen);
            Assert.Contains("  3  [picture 30x30 | Arbeit]\n  4  [Stadt]\n", screen);
            Assert.Contains("  3  [Stadt]\n  4  [picture 30x30 | Arbeit]\n", screen.Substring(screen.LastIndexOf("[DragAndDropPage]")));
        }
    }
}
