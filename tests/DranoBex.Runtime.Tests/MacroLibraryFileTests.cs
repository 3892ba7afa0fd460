/*
 * Tests CrossPlatformFileHandle and the MacroFile helpers on a desktop host where WindowsHandle is
 * active. Text, bytes and objects are written and read back, both directly and through async
 * methods that return a bool and also call success or error callbacks. Objects go through the JSON
 * or binary formatter. Failed reads and writes return false with empty outputs and a red-tagged
 * log line rather than an exception. Other tests cover path helpers, URL joining on a WebGLHandle
 * that is built but not made active, and a synchronous WebGL read that cannot finish within the
 * call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;
using static DranoBex.Runtime.MacroLibrary.MacroFile;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// Public fields and [Serializable] let both the JSON and the binary formatter round-trip this
    /// type.
    /// </summary>
    [Serializable]
    public class FileRecord
    {
        public string name;
        public int[] values;
    }

    /// <summary>
    /// Lacks [Serializable], and the binary formatter throws on it.
    /// </summary>
    public class FileOpaque { public int x; }

    /// <summary>
    /// Counts writes without touching disk. Its count stays at zero when WirteFile runs, even
    /// though it is built for the current platform.
    /// </summary>
    public class FileCountingHandle : CrossPlatformFileHandle
    {
        public int writes;
        public FileCountingHandle() : base(Application.platform) { }
        public override bool WriteTextIntoFile(string absolutePathname, string content) { writes++; return true; }
    }

    public class MacroLibraryFileTests
    {
        /// <summary>
        /// Returns a path under persistentDataPath after deleting any older copy; it does not
        /// create the folder.
        /// </summary>
        static string Folder(string name)
        {
            var dir = Path.Combine(Application.persistentDataPath, "i4a-file-" + name);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            return dir;
        }

        [Fact]
        public async Task ActiveHandleReadsAndWritesTextBytesAndFormattedObjects()
        {
            var dir = Folder("job");
            try
            {
                var handle = CrossPlatformFileHandle.ActiveFileHandle;
                Assert.IsType<WindowsHandle>(handle);
                Assert.True(handle.IsActivePlatform);

                var textPath = Path.Combine(dir, "nested", "note.txt");
                // The "nested" folder does not exist yet, so this write must create missing
                // directories.
                Assert.True(handle.WriteTextIntoFile(textPath, "abc"));
                Assert.True(handle.ReadTextFromFile(textPath, out var text));
                Assert.Equal("abc", text);
                // GetFileHash returns a 64-character uppercase hex digest of the file's contents.
                Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", textPath.GetFileHash());

                var bytesPath = Path.Combine(dir, "raw.bin");
                Assert.True(handle.WriteBytesFormFile(bytesPath, new byte[] { 1, 2, 255 }));
                Assert.True(handle.ReadBytesFormFile(bytesPath, out var bytes));
                Assert.Equal(new byte[] { 1, 2, 255 }, bytes);

                var record = new FileRecord { name = "crate", values = new[] { 3, 1, 4 } };
                var jsonPath = handle.CombinePath(dir, "record.json");
                // The JSON formatter writes indented text, with a space after each colon, as the
                // Contains check expects.
                Assert.True(handle.WriteXIntoFile(jsonPath, record, JsonSerializerFormatter.formatter));
                Assert.Contains("\"name\": \"crate\"", File.ReadAllText(jsonPath));
                Assert.True(handle.ReadXFormFile(jsonPath, out FileRecord fromJson, JsonSerializerFormatter.formatter));
                Assert.Equal("crate 3,1,4", $"{fromJson.name} {string.Join(",", fromJson.values)}");

                var binPath = Path.Combine(dir, "record.b64");
                Assert.True(handle.WriteXIntoFile(binPath, record, BinarySerializerFormatter.formatter));
                Assert.True(handle.ReadXFormFile(binPath, out FileRecord fromBin, BinarySerializerFormatter.formatter));
                Assert.Equal("crate 3,1,4", $"{fromBin.name} {string.Join(",", fromBin.values)}");

                var asyncPath = Path.Combine(dir, "async.json");
                bool written = false;
                // The async methods report success both through the returned task and through the
                // success callback, and any error callback fails the test.
                Assert.True(await handle.AsyncWriteXIntoFile(asyncPath, record, () => written = true, e => Assert.Fail(e), JsonSerializerFormatter.formatter));
                Assert.True(written);
                FileRecord fromAsync = null;
                Assert.True(await handle.AsyncReadXFormFile<FileRecord>(asyncPath, r => fromAsync = r, e => Assert.Fail(e), JsonSerializerFormatter.formatter));
                Assert.Equal("crate", fromAsync.name);
                var asyncBytes = Path.Combine(dir, "async.bin");
                // A null success callback is accepted.
                Assert.True(await handle.AsyncWriteBytesIntoFile(asyncBytes, new byte[] { 7, 0, 9 }, null, e => Assert.Fail(e)));
                byte[] fromAsyncBytes = null;
                Assert.True(await handle.AsyncReadBytesFromFile(asyncBytes, b => fromAsyncBytes = b, e => Assert.Fail(e)));
                Assert.Equal(new byte[] { 7, 0, 9 }, fromAsyncBytes);

                // The binary helper the licence code uses goes through the same formatter.
                var helperPath = Path.Combine(dir, "helper.bin");
                // SaveObjectBin and ReadObjectBin come in through the static import of MacroFile.
                record.SaveObjectBin(helperPath);
                Assert.Equal(new[] { 3, 1, 4 }, ReadObjectBin<FileRecord>(helperPath).values);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public async Task MissingFilesAndFailedWritesReportFalseWithoutThrowing()
        {
            var dir = Folder("errors");
            // The folder is created so that its own path can serve as a write target that has to
            // fail.
            Directory.CreateDirectory(dir);
            try
            {
                var handle = CrossPlatformFileHandle.ActiveFileHandle;
                var missing = Path.Combine(dir, "none.txt");
                // A missing file leaves an empty string and an empty array rather than null, while
                // an object read leaves null.
                Assert.False(handle.ReadTextFromFile(missing, out var text));
                Assert.Equal("", text);
                Assert.False(handle.ReadBytesFormFile(missing, out var bytes));
                Assert.Empty(bytes);
                Assert.False(handle.ReadXFormFile(missing, out FileRecord record, JsonSerializerFormatter.formatter));
                Assert.Null(record);

                string error = null;
                // Async failures call only the error callback and return false.
                Assert.False(await handle.AsyncReadTextFromFile(missing, s => Assert.Fail(s), e => error = e));
                Assert.NotNull(error);
                error = null;
                Assert.False(await handle.AsyncReadXFormFile<FileRecord>(missing, r => Assert.Fail("read"), e => error = e, JsonSerializerFormatter.formatter));
                Assert.NotNull(error);
                error = null;
                // A directory path as target makes the async text write fail.
                Assert.False(await handle.AsyncWriteTextIntoFile(dir, "x", () => Assert.Fail("written"), e => error = e));
                Assert.NotNull(error);

                // A directory cannot be written as a file: the error is logged in red.
                string log = Capture(() => Assert.False(handle.WriteTextIntoFile(dir, "x")));
                Assert.Contains("<color=#FF534A>", log);
                log = Capture(() => Assert.False(handle.WriteBytesFormFile(dir, new byte[1])));
                Assert.Contains("<color=#FF534A>", log);

                error = null;
                Assert.False(await handle.AsyncReadBytesFromFile(missing, b => Assert.Fail("read"), e => error = e));
                Assert.NotNull(error);
                // Unlike the handle methods, the formatter itself throws for a type without
                // [Serializable].
                Assert.ThrowsAny<Exception>(() => BinarySerializerFormatter.formatter.Serializer(new FileOpaque()));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void SpecialPathsAndWebPathsAreCombinedPerPlatform()
        {
            // Boot sets up the Application paths the expected values are built from.
            EngineHost.Boot();
            var handle = CrossPlatformFileHandle.ActiveFileHandle;
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "a.json"), handle.CombineStreamingAssets("a.json"));
            Assert.Equal(Path.Combine(Application.persistentDataPath, "p"), handle.CombinePersistentDataPath("p"));
            // The Assets folder is found under the current working directory.
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "Assets", "x"), GetAssetsDirectory("x"));
            Assert.Contains("[Warning]", Capture(() => GetPackagesDirectory()));
            string custom = null;
            // On this host a custom directory is unsupported: a message is logged and an empty
            // string is returned.
            Assert.Contains("Not Support Platform", Capture(() => custom = GetApplicationCustomDirectory("f")));
            Assert.Equal("", custom);
            // The extension is dropped and the directory is kept, joined with the platform's
            // separator.
            Assert.Equal(Path.Combine("/a", "b", "c"), "/a/b/c.txt".GetFilePathNameWithoutExtension());
            Assert.Equal("a/b/c", "a\\b\\c".ConvertPathToWebUri());

            // Building a WebGLHandle neither activates it nor replaces the active handle.
            var web = new WebGLHandle();
            Assert.False(web.IsActivePlatform);
            Assert.Same(handle, CrossPlatformFileHandle.ActiveFileHandle);
            string combined = null;
            // Web paths join with a single slash. When the second part is already an absolute URL
            // it replaces the base. A base that is not a URI logs a red error and gives an empty
            // string.
            Capture(() => combined = web.CombinePath("http://127.0.0.1/data", "cfg/a.json"));
            Assert.Equal("http://127.0.0.1/data/cfg/a.json", combined);
            Capture(() => combined = web.CombinePath("http://127.0.0.1/data/", "http://127.0.0.1/other.json"));
            Assert.Equal("http://127.0.0.1/other.json", combined);
            Assert.Contains("<color=#FF534A>", Capture(() => combined = web.CombinePath("not a uri", "x")));
            Assert.Equal("", combined);
        }

        [Fact]
        public void DesktopWritesOnceAndWebGLSyncReadDoesNotWaitOnTheMainThread()
        {
            EngineHost.Boot();
            var dir = Folder("once");
            var counting = new FileCountingHandle();
            try
            {
                // WirteFile writes through the active handle, which puts the text on disk and
                // leaves the counting handle untouched.
                Assert.True(WirteFile(Path.Combine(dir, "a.txt"), "abc"));
                Assert.Equal("abc", File.ReadAllText(Path.Combine(dir, "a.txt")));
                Assert.Equal(0, counting.writes);

                // The load would end in a later frame; the read reports it unfinished, warning once.
                bool ok = true;
                string text = null;
                // The WebGL read returns false with an empty string and logs exactly one warning
                // line.
                string log = Capture(() => ok = new WebGLHandle().ReadTextFromFile(Path.Combine(dir, "a.txt"), out text));
                Assert.False(ok);
                Assert.Equal("", text);
                Assert.Single(log.Split('\n'), l => l.StartsWith("[Warning]"));
            }
            finally { CrossPlatformFileHandle.ActiveFileHandle = WindowsHandle.handle; EngineHost.Boot(); Directory.Delete(dir, true); }
        }
    }
}
