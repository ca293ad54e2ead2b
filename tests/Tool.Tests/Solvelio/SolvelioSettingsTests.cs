/*
 * Checks three settings the tool reads at run time. Two come from values under the registry
 * Parameters key, which TestRegistry writes: whether the dynamic URL is given, and whether the DTL
 * resolver is on. The third is the connections limit, chosen from a licence first, then a field in
 * the global store entry, then a fixed default. The registry is shared state, so each test sets
 * the value it reads just before reading it.
 */
using solvelio;
using TIAPI.StrongTypes;
using Xunit;

namespace Tool.Tests.Solvelio
{
    public class SolvelioSettingsTests
    {
        [Fact]
        public void DynamicUrlIsGivenOnlyWhileTheRegistryFlagIsOne()
        {
            // The URL is stored first. The getter then gives it or an empty string, depending on
            // the flag it reads at each get.
            URLManager.DynamicURL = "http://127.0.0.1/dynamic";

            TestRegistry.SetParameter("DynamicURL", 1);
            Assert.Equal("http://127.0.0.1/dynamic", URLManager.DynamicURL);

            // Any number other than 1, such as 2, hides the URL, and so does a missing value.
            TestRegistry.SetParameter("DynamicURL", 2);
            Assert.Equal(string.Empty, URLManager.DynamicURL);

            // A string value, even one that is not a number, leaves the feature off.
            TestRegistry.SetParameter("DynamicURL", "yes");
            Assert.False(URLManager.IsDynamicURLEnabled);

            TestRegistry.SetParameter("DynamicURL", null);
            Assert.Equal(string.Empty, URLManager.DynamicURL);
        }

        [Fact]
        public void DtlResolverIsEnabledUnlessTheFlagIsZeroOrNotANumber()
        {
            // A missing value counts as enabled. Only zero or a value that is not a number
            // disables it.
            TestRegistry.SetParameter("IsDTLResolverEnabled", null);
            Assert.True(ResolverHelper.IsDTLResolverEnabled());

            TestRegistry.SetParameter("IsDTLResolverEnabled", 0);
            Assert.False(ResolverHelper.IsDTLResolverEnabled());

            TestRegistry.SetParameter("IsDTLResolverEnabled", "off");
            Assert.False(ResolverHelper.IsDTLResolverEnabled());

            TestRegistry.SetParameter("IsDTLResolverEnabled", 5);
            Assert.True(ResolverHelper.IsDTLResolverEnabled());
            // Removes the value again so the next reader sees the default.
            TestRegistry.SetParameter("IsDTLResolverEnabled", null);
        }

        [Fact]
        public void ConnectionsLimitTakesLicenceThenStoredValueThenDefault()
        {
            var global = new MemoryStoreEntry();
            global.SetField("MaximumConnectionsCount", 10);

            // userData8 is the high byte: 1 * 256 + 4.
            var licensed = new ConnectionsLimitInfo(new LicenseKeyUserInformation { userData8 = 1, userData9 = 4 }, global);
            Assert.Equal(260, licensed.MaximumConnectionsCount);

            // An empty licence gives a zero limit, so the stored field's 10 is used.
            var unlicensed = new ConnectionsLimitInfo(new LicenseKeyUserInformation(), global);
            Assert.Equal(10, unlicensed.MaximumConnectionsCount);

            // A stored zero counts as unset, so the default 32767 applies. The same object now
            // answers differently, so the field is read at each get.
            global.SetField("MaximumConnectionsCount", 0);
            Assert.Equal(32767, unlicensed.MaximumConnectionsCount);

            // The default also applies when the field is missing, even though this entry's lookup
            // throws for an absent field.
            Assert.Equal(32767, new ConnectionsLimitInfo(new MemoryStoreEntry()).MaximumConnectionsCount);
        }

        [Fact]
        public void SavedLicenceLimitIsReadBackWithoutALicence()
        {
            var global = new MemoryStoreEntry();
            // SaveInfo writes the licence limit, 0 * 256 + 7 = 7, into the global entry and saves
            // it once.
            new ConnectionsLimitInfo(new LicenseKeyUserInformation { userData9 = 7 }, global).SaveInfo();

            Assert.Equal(1, global.SaveCount);
            // With no licence given, the limit comes from the saved field.
            Assert.Equal(7, new ConnectionsLimitInfo(global).MaximumConnectionsCount);
        }
    }
}
