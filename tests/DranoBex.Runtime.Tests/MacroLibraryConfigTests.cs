/*
 * Tests the URI table in MacroConfig, the file it is saved to, and the registry of dynamic
 * entries. A template holds placeholders of the form {Section:key}, where the key is an index or a
 * name in the Scheme, Host or Path list, and placeholders expand through nested entries. The
 * static uriConfig is saved to and read from a file under StreamingAssets. Dynamic entries are
 * kept in a static registry keyed by name and value type, so each test puts back or removes what
 * it changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;
using static DranoBex.Runtime.MacroLibrary.MacroConfig;
using UriMap = DranoBex.Runtime.MacroLibrary.MacroConfig.URIConfig.UriMap;

namespace DranoBex.Runtime.Tests
{
    public class MacroLibraryConfigTests
    {
        /// <summary>
        /// A three-level table: Path entries refer to Host entries, which refer to Scheme entries,
        /// by index or by name. An entry given as a bare string has no name of its own; after the
        /// round trip it reads back as "undefined".
        /// </summary>
        static URIConfig Table() => new URIConfig
        {
            Scheme = new List<UriMap> { "http://", new UriMap("secure", "https://") },
            Host = new List<UriMap> { "{Scheme:0}127.0.0.1:8080/", new UriMap("api", "{Scheme:secure}127.0.0.1/api/") },
            Path = new List<UriMap> { new UriMap("items", "{Host:0}items?id=3"), new UriMap("login", "{Host:api}login"), new UriMap("docs", "docs/readme") },
        };

        [Fact]
        public async Task UriTableSubstitutesPlaceholdersAndRoundTripsThroughStreamingAssets()
        {
            // The static table is saved for restoring, and the whole StreamingAssets folder is
            // deleted so that the save has to create it.
            var original = uriConfig;
            var file = Path.Combine(Application.streamingAssetsPath, uriConfigFile);
            if (Directory.Exists(Application.streamingAssetsPath)) Directory.Delete(Application.streamingAssetsPath, true);
            try
            {
                uriConfig = Table();
                // "items" expands {Host:0} to Host's first entry, whose own {Scheme:0} becomes the
                // plain scheme, giving the full address checked below.
                Assert.True(uriConfig.TryGetUri("items", out var items));
                Assert.Equal("http://127.0.0.1:8080/items?id=3", items.ToString());
                Assert.True(uriConfig.TryGetUri("login", out var login));
                Assert.Equal("https://127.0.0.1/api/login", login.ToString());

                bool? saved = null;
                // The save reports success twice, through the returned task and through the
                // callback, and both are checked.
                Assert.True(await SaveUriConfigFile(ok => saved = ok));
                Assert.True(saved);
                Assert.True(File.Exists(file));

                // An empty table is put in first so the lookup after the read can only succeed
                // from the file's contents.
                uriConfig = new URIConfig();
                Assert.False(uriConfig.TryGetUri("login", out _));
                bool? read = null;
                Assert.True(await ReadUriConfigFile(ok => read = ok));
                Assert.True(read);
                Assert.True(uriConfig.TryGetUri("login", out login));
                Assert.Equal("https://127.0.0.1/api/login", login.ToString());
                Assert.Equal("undefined", uriConfig.Scheme[0].name);
            }
            finally
            {
                uriConfig = original;
                // Only the file is removed; the folder the save created stays.
                File.Delete(file);
            }
        }

        [Fact]
        public async Task PlaceholdersFallBackToNamesAndMissingEntriesFail()
        {
            var table = Table();
            // A template with no placeholders comes back unchanged and still counts as success.
            Assert.True(table.TryGetAddress("plain/text", out var plain));
            Assert.Equal("plain/text", plain);
            // An index past the end of Host, here 9 and below -1, expands to nothing, whereas an
            // unknown name throws ArgumentNullException. A missing index and a missing name
            // therefore fail in different ways.
            Assert.True(table.TryGetAddress("{Scheme:secure}127.0.0.1:{Host:9}443/", out var both));
            Assert.Equal("https://127.0.0.1:443/", both);
            Assert.True(table.TryGetAddress("{Scheme:undefined}x", out var bare));
            Assert.Equal("http://x", bare);
            Assert.True(table.TryGetAddress("x{Host:-1}y", out var unknown));
            Assert.Equal("xy", unknown);
            Assert.Throws<ArgumentNullException>(() => table.TryGetAddress("{Host:nope}", out _));

            // An unknown name fails with a null Uri, while "docs" succeeds even though it has no
            // scheme and so gives a relative Uri.
            Assert.False(table.TryGetUri("nothing", out var none));
            Assert.Null(none);
            Assert.True(table.TryGetUri("docs", out var docs));
            Assert.False(docs.IsAbsoluteUri);

            // The shipped table only builds addresses.
            Assert.True(uriConfig.TryGetUri("test", out var shipped));
            // This reads the table uriConfig held before any file was read in this test.
            Assert.Equal(("10.10.0.72", "/Test"), (shipped.Host, shipped.AbsolutePath));

            var original = uriConfig;
            var file = Path.Combine(Application.streamingAssetsPath, uriConfigFile);
            // Without the file, ReadUriConfigFile returns false, passes false to its callback,
            // logs an error and keeps the same table object.
            if (File.Exists(file)) File.Delete(file);
            // CaptureAsync is used because the read has to be awaited while the log is being
            // collected.
            var log = await TestLog.CaptureAsync(async () =>
            {
                bool? read = null;
                Assert.False(await ReadUriConfigFile(ok => read = ok));
                Assert.False(read);
                Assert.Same(original, uriConfig);
            });
            Assert.Contains("[Error]", log);
        }

        [Fact]
        public void DynamicEntriesAreKeyedByNameAndValueType()
        {
            try
            {
                // Adding the same name and type twice does not throw, and a string value under the
                // same name is kept as a separate entry.
                AddDynamicOK("i4a.speed", 3);
                AddDynamicOK("i4a.speed", 4);
                AddDynamicOK("i4a.speed", "fast");
                Assert.True(SetDynamicOK("i4a.speed", 5));
                // Setting an unregistered name returns false; it does not add an entry.
                Assert.False(SetDynamicOK("i4a.other", 5));

                // Removing through an entry matches the value's type and not its stored value. The
                // int-valued removal leaves the string entry settable, and removing with "x" still
                // removes the entry that holds "slow".
                RemoveDynamicOK(new ObjectKeyPairConfig("i4a.speed", 0));
                Assert.True(SetDynamicOK("i4a.speed", "slow"));
                RemoveDynamicOK(new ObjectKeyPairConfig("i4a.speed", "x"));
                Assert.False(SetDynamicOK("i4a.speed", "slow"));

                AddDynamicOK("i4a.a", 1);
                AddDynamicOK("i4a.a", "one");
                // Removing by name alone also takes out the int entry under that name.
                RemoveDynamicOK("i4a.a");
                Assert.False(SetDynamicOK("i4a.a", 1));

                // A value set after a null one (or after SetNull) is read back.
                var entry = new ObjectKeyPairConfig("i4a.n", (object)null);
                // An entry created with a null value still accepts an int, so the initial null
                // does not fix its type.
                Assert.True(entry.SetValue(6));
                Assert.Equal(6, entry.GetValue());
                entry.SetNull();
                Assert.Null(entry.GetValue());
                Assert.True(entry.SetValue(7));
                Assert.Equal(7, entry.GetValue<int>());
            }
            finally { RemoveDynamicOK("i4a.speed"); RemoveDynamicOK("i4a.a"); }
        }
    }
}
