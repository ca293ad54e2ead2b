/*
 * Checks how core version strings map to numbers and feature levels, and how a VersionedCore loads
 * its core assembly from a pool folder. Version comparisons go through CoreVersionToNumber. The
 * input and DTL engine versions follow the service release. Constructing a core makes it
 * VersionedCore.Current.
 */
using System;
using System.IO;
using solvelio;
using Xunit;

namespace Tool.Tests.Solvelio
{
    public class VersionedCoreTests
    {
        [Fact]
        public void VersionNumbersOrderTheCores()
        {
            // The SR10 constant maps to 110. A string that is not one of the known versions, such
            // as "107", maps to 0.
            Assert.Equal(110, VersionedCore.CoreVersionToNumber(VersionedCore.CORE_VERSION_10_SR10));
            Assert.Equal(0, VersionedCore.CoreVersionToNumber("107"));
            // Order follows the mapped numbers, not the strings, so "110" comes before "11". An
            // unknown version maps to 0, which puts it before "10" but leaves two unknowns
            // unordered.
            Assert.True(VersionedCore.IsOlderThan("110", "11"));
            Assert.True(VersionedCore.IsOlderThan("unknown", "10"));
            Assert.False(VersionedCore.IsOlderThan("unknown", "other"));
        }

        [Fact]
        public void InputAndDtlVersionsFollowTheServiceRelease()
        {
            Assert.Equal(2, VersionedCore.GetInputVersion("104"));
            Assert.Equal(2, VersionedCore.GetInputVersion("110"));
            Assert.Equal(1, VersionedCore.GetInputVersion("109"));
            Assert.Equal(1, VersionedCore.GetInputVersion("11"));
            // A null version gives input version 1 rather than throwing.
            Assert.Equal(1, VersionedCore.GetInputVersion(null));

            // The required DTL engine version steps from 1 to 2 between "103" and "104".
            Assert.Equal(1, VersionedCore.GetRequiredDtlEngineVersion("103"));
            Assert.Equal(2, VersionedCore.GetRequiredDtlEngineVersion("104"));
        }

        [Fact]
        public void CoreIsLoadedByVersionFromThePoolFolder()
        {
            // A fresh, empty pool folder for each run.
            string pool = Path.Combine(Path.GetTempPath(), "tool-tests-pool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pool);
            // The constructor looks for the core's assembly in the pool, named as iwwp106.dll
            // below, and throws FileNotFoundException while it is missing.
            Assert.Throws<FileNotFoundException>(() => new VersionedCore(pool, "106"));

            // Any assembly serves as core 106 here: below 108 no JSON parser is asked of it.
            File.Copy(typeof(TIAPI.StrongTypes.IStoreEntry).Assembly.Location, Path.Combine(pool, "iwwp106.dll"));
            // Constructing the core also sets VersionedCore.Current to it.
            var core = new VersionedCore(pool, "106");
            Assert.Same(core, VersionedCore.Current);
            // CreateJSONParser gives null for this core, which is why any assembly will do.
            Assert.Null(core.CreateJSONParser());
            Assert.Equal(2, core.GetRequiredDtlEngineVersion());
        }

        /// <summary>A call result of several top-level nodes goes into the output document whole.</summary>
        [Fact]
        public void OutputDocumentKeepsEveryNodeOfAnAppendedResult()
        {
            // The pool for core 110 is the folder of the tool's own assembly, taken from its
            // CodeBase URI.
            string folder = Path.GetDirectoryName(new Uri(typeof(VersionedCore).Assembly.CodeBase).LocalPath);
            var output = new VersionedCore(folder, "110").CreateWebServiceOutputXmlDocument("WebService");
            // The appended text has a comment and two sibling Result elements at top level, so it
            // has no single root. Finding the second Result shows that nothing after the first
            // node was dropped.
            output.Append("<!-- first call --><Result>1</Result><Result>2</Result>");
            Assert.Contains("2</Result>", output.XmlString);
        }
    }
}
