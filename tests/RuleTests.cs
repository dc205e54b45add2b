using Game.Windows;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules that the jobs rest on, checked on the game's own classes without a scene.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void BrowserAddressParsesAndNormalizes()
        {
            var site = BrowserAddress.Parse("  Y.Com/Home ");
            Assert.Equal("y.com", site.Host);
            Assert.Equal("/Home", site.Path);
            Assert.Equal("y.com/Home", site.NormalizedUrl);

            // Blank input and about:blank both lead to the home listing.
            Assert.Equal(BrowserAddress.HomeUrl, BrowserAddress.Parse("").NormalizedUrl);
            Assert.Equal(BrowserAddress.HomeUrl, BrowserAddress.Parse("about:blank").NormalizedUrl);

            // A bare host gets the root path; another scheme is kept in the URL; the fragment is unescaped.
            Assert.Equal("insta.com/", BrowserAddress.Parse("insta.com").NormalizedUrl);
            var other = BrowserAddress.Parse("HTTPS://Deanon.onion/post#Part%20Two");
            Assert.Equal("https", other.Scheme);
            Assert.Equal("Part Two", other.Fragment);
            Assert.Equal("https://deanon.onion/post#Part Two", other.NormalizedUrl);
            Assert.Equal("deanon.onion/post", other.RouteKey);
        }
    }
}
