/*
 * Checks URLEncoder.Encode: a null encoding gives Latin-1 (ß as %df, space as +), UTF-8 gives two
 * bytes, UTF-16 leaves the text unchanged.
 */
using Com.Evletro.Common.Util;
using Xunit;

namespace Tests.Common
{
    public class UrlEncodingTests
    {
        [Fact]
        public void StopNamesAreSentInLatin1UnlessUtf8IsAsked()
        {
            Assert.Equal("Stra%dfe+am+Markt", URLEncoder.Encode("Straße am Markt", null));
            Assert.Equal("Stra%c3%9fe", URLEncoder.Encode("Straße", "UTF-8"));
            Assert.Equal("Straße", URLEncoder.Encode("Straße", "UTF-16"));
        }
    }
}
