using System;
using System.IO;
using Android.App;
using Com.Evletro.Common.Droid.I18n;
using Com.Evletro.Common.Droid.Profile;
using Com.Evletro.Common.Droid.Util.Storage;
using Xunit;

namespace Tests.Android
{
    /// <summary>
    /// The Android services the shared code gets through DependencyService, run on the device stand-in.
    /// </summary>
    public class PlatformServiceTests
    {
        [Fact]
        public void TranslationsComeFromTheAppAssetsAndMissingTextComesBackAsItsKey()
        {
            ContextImpl.Instance.AssetsDir = Path.Combine(AppContext.BaseDirectory, "Android", "Assets");
            var locale = new AndroidLocale();

            locale.LoadTranslationFiles("en");

            Assert.Equal("It's the companion title", locale.GetString("AndroidTest_Title"));
            Assert.Equal("Touch to go on", locale.GetString("AndroidTest_Hint"));
            // A key with no entry in the loaded files comes back as the key itself, not as null.
            Assert.Equal("AndroidTest_Missing", locale.GetString("AndroidTest_Missing"));
        }

        [Fact]
        public void SettingsAreKeptPerContainerAndOnlyOverwrittenWhenAsked()
        {
            ContextImpl.Instance.DataRoot = Directory.CreateTempSubdirectory("evletro-android-").FullName;
            var app = new AndroidSettingsContainer();
            app.InitContainer();
            // Only the second container gets a name, and the asserts show the two keep the same
            // key apart.
            var efa = new AndroidSettingsContainer { ContainerName = "efa_prefs" };
            efa.InitContainer();

            app.AddSetting("AndroidTest_Key", "first", false);
            // With the third argument false an existing value stays, so the key keeps "first"; efa
            // passes true.
            app.AddSetting("AndroidTest_Key", "second", false);
            efa.AddSetting("AndroidTest_Key", "efa", true);

            Assert.Equal("first", app.GetSetting("AndroidTest_Key", null));
            Assert.Equal("efa", efa.GetSetting("AndroidTest_Key", null));
            app.RemoveSetting("AndroidTest_Key");
            // After removal the getter falls back to its second argument.
            Assert.Equal("none", app.GetSetting("AndroidTest_Key", "none"));
            Directory.Delete(ContextImpl.Instance.DataRoot, true);
        }

        [Fact]
        public void AMoveWhoseCopyFailsKeepsTheSourceFile()
        {
            var folder = Directory.CreateTempSubdirectory("evletro-android-").FullName;
            var source = Path.Combine(folder, "history.txt");
            File.WriteAllText(source, "saved");

            // The target's parent folder "missing" is never created, so the copy fails and the
            // source must keep its content.
            AndroidFile.MoveFolder(new Java.IO.File(source), new Java.IO.File(Path.Combine(folder, "missing", "history.txt")));

            Assert.Equal("saved", File.ReadAllText(source));
            Directory.Delete(folder, true);
        }
    }
}
