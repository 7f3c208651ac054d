/*
 * Checks that English is the only language LocalizationInfo lists as available.
 */
using Tordavia.FCM.Utils;
using Xunit;

namespace Tordavia.FCM.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void AvailableLanguagesListTheEnglishMessages()
        {
            Assert.Equal(new[] { "en" }, LocalizationInfo.GetAvailableLanguages());
        }
    }
}
