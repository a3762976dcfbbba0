/*
 * Checks GetCaptionValue: a missing key gives an empty string, and a present key gives its value.
 * The assembly attribute below runs all tests one after another, because HostTest sets environment
 * variables that are shared by the whole process.
 */
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zeus.Logic.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void GetCaptionValue_BrakKluczaDajePustyNapis()
        {
            var captions = new Dictionary<string, string> { { "Okno8", "Kreator wysyłki" } };

            Assert.Equal(string.Empty, captions.GetCaptionValue("AktCRL"));
            Assert.Equal("Kreator wysyłki", captions.GetCaptionValue("Okno8"));
        }
    }
}
