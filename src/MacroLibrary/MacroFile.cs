/*
 * Builds absolute paths from Unity's data folders, the working directory and operating-system
 * special folders, and reads and writes text, JSON and binary-serialized objects at those paths.
 * The older helpers, marked obsolete, combine a path builder with File calls and a serializer;
 * WirteFile hands WebGL writes to the active platform handler instead. CrossPlatformFileHandle is
 * the newer route: WindowsHandle and WebGLHandle each list the platforms they serve, and the
 * instance whose list contains Application.platform stores itself as the shared active handler
 * when it is constructed. RalneviaSerializerFormatter subclasses turn objects into strings, so the
 * handlers' text methods can store JSON or Base64-encoded binary data alike.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using DranoBex.Runtime.Type;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.IO.Compression;
using static DranoBex.Runtime.MacroLibrary.MacroFile;
using DranoBex.Runtime.Type.Base;
using SerializerHelper;
using UnityEngine.Networking;

namespace DranoBex.Runtime.MacroLibrary
{
#region 链式编程
    /// <summary>
    /// Static container: the path and file helpers are static or extension methods on path strings,
    /// and the platform handlers and formatters are nested types reached through this class.
    /// </summary>
    public static class MacroFile
    {
        /// <summary>
        /// Read from Application.platform on every access, so the switch in
        /// GetApplicationCustomDirectory and the WebGL test in WirteFile always see the running
        /// platform.
        /// </summary>
        public static RuntimePlatform Platform => Application.platform;

        #region 获取各类路径
        /// <summary>
        /// Joins a name onto an operating-system special folder; for example ApplicationData and
        /// "ralnevia.bin" give that folder's path followed by the file name. Every SpecialFolder
        /// overload of the read/write helpers below resolves its file through here.
        /// </summary>
        public static string GetSpecialPath(string fileName,Environment.SpecialFolder specialFolder)
        {
                return Path.Combine(Environment.GetFolderPath(specialFolder),fileName);
        }
        public static string GetProjectDirectory(string path)
        {
            // Resolved against the process's current working directory rather than a Unity data
            // path, so the result moves if the working directory changes.
            return Path.Combine(Directory.GetCurrentDirectory(), path);
        }
        /// <summary>
        /// A null path returns the Assets folder itself; any other value, an empty string included,
        /// is appended below it.
        /// </summary>
        public static string GetAssetsDirectory(string path = null)
        {
            // The warning is logged only while Application.isPlaying is true; the path is still
            // returned.
            if (Application.isPlaying) Debug.LogWarning("不建议在生产环境中使用工程Assets路径");
            if (path==null) return  Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            else return Path.Combine(Directory.GetCurrentDirectory(), "Assets", path);
        }
        /// <summary>
        /// Same rules as GetAssetsDirectory, rooted at the Packages folder under the working
        /// directory.
        /// </summary>
        public static string GetPackagesDirectory(string path = null)
        {
            if (Application.isPlaying) Debug.LogWarning("不建议在生产环境中使用工程Package路径");
            if (path == null) return Path.Combine(Directory.GetCurrentDirectory(), "Packages");
            else return Path.Combine(Directory.GetCurrentDirectory(), "Packages", path);
        }
        [System.Obsolete("不适合用于生产环境")]
        public static string GetApplicationCustomDirectory(string fileName="")
        {
            string selectPath;
            switch (Platform)
            {
                // In the editor dataPath points at the Assets folder, so its parent is the project
                // root; a null parent falls back to an empty string, leaving only fileName.
                case RuntimePlatform.WindowsEditor:
                    selectPath = Directory.GetParent(Application.dataPath)?.ToString() ?? "";
                    selectPath = Path.Combine(selectPath, fileName);
                    break;
                case RuntimePlatform.WindowsPlayer:
                    // In a Windows player dataPath is the player's data folder, and the name is
                    // joined beneath it.
                    selectPath = Application.dataPath;
                    selectPath = Path.Combine(selectPath, fileName);
                    break;
                case RuntimePlatform.Android:
                    // Android uses persistentDataPath, the app's writable per-user location.
                    selectPath = Application.persistentDataPath;
                    selectPath = Path.Combine(selectPath, fileName);
                    break;
                // WebGL returns the StreamingAssets location alone; fileName is not appended on
                // this branch.
                case RuntimePlatform.WebGLPlayer:
                    selectPath = Application.streamingAssetsPath;
                    break;
                // Any other platform logs and returns an empty string, so callers must check for
                // it before combining or opening.
                default:
                    Debug.Log($"Not Support Platform {Platform}");
                    selectPath = string.Empty;  
                    break;
            }
            return selectPath;            
        }
        #endregion

        #region 文件操作
        /// <summary>
        /// Extension form lets a path be tested as path.FileExists(); File.Exists returns false for
        /// null, empty or missing paths instead of throwing.
        /// </summary>
        public static bool FileExists(this string path)
        {
            return File.Exists(path);
        }
        /// <summary>
        /// Hashes the file's contents with SHA-256 and returns the digest as uppercase hex text.
        /// </summary>
        public static string GetFileHash(this string filePath)
        {

            // Only null is rejected here; an empty or missing path reaches File.OpenRead, which
            // throws its own exception.
            if (filePath == null) throw new ArgumentNullException("给定文件路径为空，无法计算哈希");
            using (SHA256 sha256 = SHA256.Create())
            {
                // The 1,200,000-byte buffer lets large files be hashed in chunks without loading
                // them whole; disposing the BufferedStream also closes the file stream from
                // File.OpenRead.
                using (BufferedStream bufferedFileStream = new BufferedStream(File.OpenRead(filePath), 1200000))
                {
                    byte[] hashValue = sha256.ComputeHash(bufferedFileStream);
                    // BitConverter writes each byte as two hex digits separated by dashes;
                    // removing them gives a 64-character string, e.g. bytes 0A FF become "0A-FF"
                    // and then "0AFF".
                    return BitConverter.ToString(hashValue).Replace("-", "");
                }
            }
        }
        /// <summary>
        /// Keeps the directory and drops only the last extension: "data/save.tar.gz" gives "data"
        /// joined with "save.tar" using the platform separator. With no directory part the bare
        /// name is returned.
        /// </summary>
        public static string GetFilePathNameWithoutExtension(this string path) => Path.Combine(Path.GetDirectoryName(path),Path.GetFileNameWithoutExtension(path));
        public static string GetFileName(this string path) => Path.GetFileName(path);
        public static string GetFileNameWithoutExtension(this string path) => Path.GetFileNameWithoutExtension(path)
;        /// <summary>
        /// 转换windows文件路径到Web网址
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string ConvertPathToWebUri(this string filePath)
        {
            // Only swaps backslashes for forward slashes: "C:\a\b.txt" becomes "C:/a/b.txt"; no
            // scheme is added and nothing is escaped.
            return filePath.Replace("\\", "/");
        }
        #endregion

        #region 各类路径下的文件操作
        /// <summary>
        /// 把文件名转换为基于 StreamingAssets 目录的绝对路径名
        /// </summary>
        [Obsolete]
        public static string GetStreamingFile(string filePath)
        {
            // Plain Path.Combine: if filePath is already rooted it is returned unchanged and the
            // StreamingAssets prefix is dropped. The DataPath and PersistentData variants below
            // follow the same rule.
            return Path.Combine(Application.streamingAssetsPath, filePath);
        }
        /// <summary>
        /// 把文件名转换为基于 DataPath 目录的绝对路径名
        /// </summary>
        [Obsolete]
        public static string GetDataPathFile(string filePath)
        {
            return Path.Combine(Application.dataPath, filePath);
        }
        /// <summary>
        /// 把文件名转换为基于 PersistentData 目录的绝对路径名
        /// </summary>
        [Obsolete]
        public static string GetPersistentDataPath(string filePath)
        {
            return Path.Combine(Application.persistentDataPath, filePath);
        }
        #endregion

        #region 文件字符串的同步读写

        /// <summary>
        /// Creates any missing parent folder, then overwrites the file; write failures are logged
        /// and returned as false, while errors from creating the folder sit outside the try and
        /// reach the caller.
        /// </summary>
        [Obsolete]
        public static bool WirteFile(string absFilePath, string writeText)
        {
            // WebGL writes through its handler (a download); every other platform writes directly.
            if (Platform == RuntimePlatform.WebGLPlayer) return CrossPlatformFileHandle.ActiveFileHandle.WriteTextIntoFile(absFilePath, writeText);
            string folderName = Path.GetDirectoryName(absFilePath);
            if (!Directory.Exists(folderName))
                Directory.CreateDirectory(folderName);
            try
            {
                File.WriteAllText(absFilePath, writeText);
                return true;
            }
            catch (Exception ex)
            {
                RalneviaLogger.CCError("无法将对象保存到" + absFilePath + ":" + ex.Message, null);
                return false;
            }
        }
        [Obsolete]
        public static string ReadFile(string absFilePath)
        {
            // A missing file yields an empty string, which looks the same as an empty existing
            // file; the out overload below tells the two apart.
            if (File.Exists(absFilePath))
                return File.ReadAllText(absFilePath);
            return string.Empty;
        }
        [Obsolete]
        public static bool ReadFile(string absFilePath,out string textContent)
        {
            // The bool reports whether the file existed; textContent is always assigned, empty
            // when it did not.
            if (File.Exists(absFilePath))
            {
                textContent = File.ReadAllText(absFilePath);
                return true;
            }
            textContent = string.Empty;
            return false;
        }
        /// <summary>
        /// Text comes first here, unlike the absolute-path overload. A call with just two strings
        /// binds to WirteFile(absFilePath, writeText), because C# prefers the overload needing no
        /// default arguments, so the SpecialFolder must be passed explicitly to reach this one.
        /// </summary>
        [Obsolete]
        public static void WirteFile(string writeText, string fileName,Environment.SpecialFolder specialFolder = Environment.SpecialFolder.ApplicationData)
        {
            WirteFile(GetSpecialPath(fileName, specialFolder), writeText);
        }
        /// <summary>
        /// A call with one string binds to ReadFile(absFilePath) instead; pass the SpecialFolder to
        /// resolve the name under that folder.
        /// </summary>
        [Obsolete]
        public static string ReadFile(string fileName, Environment.SpecialFolder specialFolder = Environment.SpecialFolder.ApplicationData)
        {
            return ReadFile(GetSpecialPath(fileName, specialFolder));
        }
        [Obsolete]
        public static bool ReadFile(string fileName,out string textContent, Environment.SpecialFolder specialFolder = Environment.SpecialFolder.ApplicationData)
        {
            return ReadFile(GetSpecialPath(fileName, specialFolder),out textContent);
        }
        /// <summary>
        /// With a single string the call binds to the extension FileExists(path); this overload is
        /// reached with no arguments or with a SpecialFolder.
        /// </summary>
        [Obsolete]
        public static bool FileExists(string fileName="ralnevia.bin",Environment.SpecialFolder specialFolder = Environment.SpecialFolder.ApplicationData)
        {
            return FileExists(GetSpecialPath(fileName, specialFolder));
        }
        #endregion

        #region 各类格式化器的同步读写

        /// <summary>
        /// Two string arguments select WirteFile(absFilePath, writeText), so path is used as given
        /// and a relative name resolves against the working directory.
        /// </summary>
        [Obsolete]
        public static void SaveObjectBin(this object target, string path = "ralnevia.bin")
        {
            WirteFile(path, BinaryFormatterHelper.Serialized(target));
        }
        /// <summary>
        /// The single argument selects ReadFile(absFilePath); a missing file passes an empty string
        /// to BinaryFormatterHelper.Deserialized.
        /// </summary>
        [Obsolete]
        public static T ReadObjectBin<T>(string path = "ralnevia.bin")
        {
            return BinaryFormatterHelper.Deserialized<T>(ReadFile(path));
        }

        /// <summary>
        /// Resolves fileName under the special folder before writing, unlike the path overload
        /// above.
        /// </summary>
        [Obsolete]
        public static void SaveObjectBin(this object target,Environment.SpecialFolder specialFolder = Environment.SpecialFolder.ApplicationData, string fileName = "ralnevia.bin")
        {
            WirteFile(GetSpecialPath(fileName,specialFolder), BinaryFormatterHelper.Serialized(target));
        }
        [Obsolete]
        public static T ReadObjectBin<T>(Environment.SpecialFolder specialFolder = Environment.SpecialFolder.ApplicationData,string fileName = "ralnevia.bin")
        {
            return BinaryFormatterHelper.Deserialized<T>(ReadFile(GetSpecialPath(fileName, specialFolder)));
        }
        /// <summary>
        /// NamingStrategy null keeps member names as declared. With IgnoreSerializableAttribute
        /// false, types marked [Serializable] are written field by field, private fields included,
        /// and with IgnoreSerializableInterface false ISerializable types use their own
        /// serialization. Defaults and nulls are both written. Only the out overload of
        /// ReadObjectFormJsonFile uses this automatically; other helpers take it only when passed
        /// in.
        /// </summary>
        public static readonly JsonSerializerSettings DefaultJsonSetting = new JsonSerializerSettings()
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = null,
                //禁止序列化器所有隐式属性。 这允许您明确指定将使用哪些字段进行序列化和反序列化。
                SerializeCompilerGeneratedMembers = false,
                IgnoreSerializableInterface = false,
                IgnoreSerializableAttribute = false
            },
            DefaultValueHandling = DefaultValueHandling.Include,
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore  // 自动忽略循环引用
        };
        /// <summary>
        /// Changes only loop handling; every other option keeps Json.NET's defaults, so unlike
        /// DefaultJsonSetting it does not switch [Serializable] types to field-based output.
        /// </summary>
        public static readonly JsonSerializerSettings JsonSettingIgnoreLoopHandling = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore  // 自动忽略循环引用
        };
        [Obsolete]
        public static void SaveObjectToJsonFile(string absfilePath, object serializeTarget, JsonSerializerSettings setting = null)
        {
            // Output is always indented; a null setting makes JsonConvert use its default
            // settings.
            WirteFile(absfilePath, JsonConvert.SerializeObject(serializeTarget, Formatting.Indented, setting));
        }
        [Obsolete]
        public static T ReadObjectFormJsonFile<T>(string absfilePath, JsonSerializerSettings setting = null)
        {
            // A missing file returns default(T), null for reference types, without throwing;
            // malformed JSON in an existing file still throws from JsonConvert.
            if (!File.Exists(absfilePath)) return default(T);
            return JsonConvert.DeserializeObject<T>(ReadFile(absfilePath), setting);
        }
        /// <summary>
        /// Unlike the overload above, always deserializes with DefaultJsonSetting and reports
        /// through the bool whether the file existed.
        /// </summary>
        [Obsolete]
        public static bool ReadObjectFormJsonFile<T>(string absfilePath,out T obj)
        {
            if (!File.Exists(absfilePath))
            {
                obj = default;
                return false;
            }
            obj = JsonConvert.DeserializeObject<T>(ReadFile(absfilePath), DefaultJsonSetting);
            return true;
        }

        /// <summary>
        /// This attribute applies to SaveObjectToStreamingJsonFile; the Streaming, DataPath and
        /// PersistentData helpers below each map a relative name through the matching Get...File
        /// method and then call the absolute-path JSON helpers.
        /// </summary>
        [Obsolete]
        #region 客户端同步读写
        //客户端同步读写
        public static void SaveObjectToStreamingJsonFile(string filePath, object serializeTarget, JsonSerializerSettings setting = null)
        {
            SaveObjectToJsonFile(GetStreamingFile(filePath), serializeTarget, setting);
        }
        [Obsolete]
        public static T ReadObjectFormStreamingJsonFile<T>(string filePath, JsonSerializerSettings setting = null) 
        {
            // The existence check is repeated inside ReadObjectFormJsonFile; either way a missing
            // file gives default.
            if (!File.Exists(GetStreamingFile(filePath))) return default;
            return ReadObjectFormJsonFile<T>(GetStreamingFile(filePath), setting);
        }
        [Obsolete]
        public static bool ReadObjectFormStreamingJsonFile<T>(string filePath,out T obj, JsonSerializerSettings setting = null)
        {
            // The path is computed once and used for both the check and the read.
            var streamingFile = GetStreamingFile(filePath);
            if (!File.Exists(streamingFile))
            {
                obj = default;
                return false;
            }
            // obj can still be null when the file exists but holds the JSON literal null; true
            // only means the file was found.
            obj = ReadObjectFormJsonFile<T>(streamingFile, setting);
                return true;
        }
        [Obsolete]
        public static void SaveObjectToDataPathJsonFile(string filePath, object serializeTarget,JsonSerializerSettings setting=null)
        {
            SaveObjectToJsonFile(GetDataPathFile(filePath), serializeTarget, setting);
        }
        [Obsolete]
        public static T ReadObjectFormDataPathJsonFile<T>(string filePath,JsonSerializerSettings setting = null)
        {
            if (!File.Exists(GetDataPathFile(filePath))) return default;
            return ReadObjectFormJsonFile<T>(GetDataPathFile(filePath), setting);
        }
        [Obsolete]
        public static bool ReadObjectFormDataPathJsonFile<T>(string filePath,out T obj, JsonSerializerSettings setting = null)
        {
            var dataPathFile = GetDataPathFile(filePath);
            if (!File.Exists(dataPathFile))
            {
                obj = default;
                return false;
            }
            obj = ReadObjectFormJsonFile<T>(dataPathFile, setting);
            return true;
        }
        [Obsolete]
        public static void SaveObjectToPersistentDataPathJsonFile(string filePath, object serializeTarget, JsonSerializerSettings setting = null)
        {
            SaveObjectToJsonFile(GetPersistentDataPath(filePath), serializeTarget, setting);
        }
        [Obsolete]
        public static T ReadObjectFormPersistentDataPathJsonFile<T>(string filePath, JsonSerializerSettings setting = null)
        {
            if (!File.Exists(GetPersistentDataPath(filePath))) return default;
            return ReadObjectFormJsonFile<T>(GetPersistentDataPath(filePath), setting);
        }
        [Obsolete]
        public static bool ReadObjectFormPersistentDataPathJsonFile<T>(string filePath,out T obj, JsonSerializerSettings setting = null)
        {
            var persistentFile = GetPersistentDataPath(filePath);
            if (!File.Exists(persistentFile))
            {
                obj = default;
                return false;
            }
            obj = ReadObjectFormJsonFile<T>(persistentFile, setting);
            return true;
        }
        #endregion
        [Obsolete]
        public static void SaveObjectToX(string fileName,object serializeTarget,RalneviaSerializerFormatter formatter,Environment.SpecialFolder specialFolder)
        {
            // Writes whatever string the formatter produces: Base64 text for
            // BinarySerializerFormatter, indented JSON for JsonSerializerFormatter.
            WirteFile(GetSpecialPath(fileName, specialFolder), formatter.Serializer(serializeTarget));
        }
        [Obsolete]
        public static T ReadObjectFromX<T>(string fileName, RalneviaSerializerFormatter formatter, Environment.SpecialFolder specialFolder)
        {
            // A missing file returns default; an existing file is passed whole to the formatter,
            // which throws on content it cannot parse.
            if (ReadFile(GetSpecialPath(fileName, specialFolder), out string content))
            {
                return formatter.Deserializer<T>(content); 
            }
            return default;
        }
        #endregion

        /// <summary>
        /// Base for per-platform file access. Each virtual read and write throws
        /// NotImplementedException unless a subclass overrides it: WindowsHandle overrides all
        /// eight, WebGLHandle only the four text methods plus CombinePath. The serializer helpers
        /// sit on the text methods, so they work on any handler that overrides those.
        /// </summary>
        public abstract class CrossPlatformFileHandle
        {
            #region 静态成员
            /// <summary>
            /// 当前激活的处理对象
            /// </summary>
            private static CrossPlatformFileHandle activeFileHandle;
            #endregion

            /// <summary>
            /// Platforms this handler serves, set by the constructor; changing it later alters
            /// IsActivePlatform but not an already stored active handler.
            /// </summary>
            public RuntimePlatform[] runtimePlatform;

            /// <summary>
            /// True when Application.platform appears in the list; an empty list gives false.
            /// </summary>
            public bool IsActivePlatform => runtimePlatform.Any(a => a == Application.platform);

            public static CrossPlatformFileHandle ActiveFileHandle
            {
                get
                {
                    // Reading WindowsHandle.handle and WebGLHandle.handle here forces both types'
                    // static fields to initialize, and each instance's base constructor registers
                    // itself if it lists the running platform. The assembly scan runs only when
                    // one of the three is still null.
                    if (WindowsHandle.handle != null && WebGLHandle.handle != null && activeFileHandle != null) { } else
                    {
                        var handleTypes = MacroReflection.GetAllAssignableTypeInExecuteAssembly(typeof(CrossPlatformFileHandle));
                        foreach (var handleType in handleTypes)
                        {
                            // Each subtype found must declare a public static field named handle.
                            // FieldInfo.SetValue ignores its object argument for static fields, so
                            // passing activeFileHandle has no effect; registration happens in the
                            // base constructor, not through this assignment.
                            var field = handleType.GetField("handle", BindingFlags.Static | BindingFlags.Public);
                            field.SetValue(activeFileHandle, MacroReflection.OverridingInstance(handleType));
                        }
                    }

                    // Example: on Android neither WindowsHandle nor WebGLHandle lists the
                    // platform, so unless another subtype in the assembly does, activeFileHandle
                    // stays null and the getter throws.
                    if (activeFileHandle != null) return activeFileHandle;
                    throw new Exception("当前程序集上未定义与目标平台契合的文件处理器，请先定义文件处理器。");
                }
                // The internal setter lets code in this assembly replace the handler directly.
                internal set => activeFileHandle = value;
            }

            public CrossPlatformFileHandle(params RuntimePlatform[] platform)
            {
                this.runtimePlatform = platform;
                // Each matching instance overwrites the stored handler, so the last one
                // constructed for a platform wins. With no platforms passed, params gives an empty
                // array and the instance never registers.
                if (IsActivePlatform) { activeFileHandle = this; }
            }

            #region 同步读写接口

            public virtual bool ReadTextFromFile(string absolutePathname, out string content)
            {
                throw new NotImplementedException("该平台不支持同步读取文件");
            }
            public virtual bool ReadBytesFormFile(string absolutePathname, out byte[] content)
            {
                throw new NotImplementedException("该平台不支持同步读取字节流");
            }
            public virtual bool WriteTextIntoFile(string absolutePathname, string content)
            {
                throw new NotImplementedException("该平台不支持同步写入文件");
            }
            public virtual bool WriteBytesFormFile(string absolutePathname, byte[] content)
            {
                throw new NotImplementedException("该平台不支持同步写入字节流");
            }
            #endregion

            #region 异步读写接口

            public virtual async Task<bool> AsyncReadTextFromFile(string absolutePathname, Action<string> complete, Action<string> loadError)
            {
                // The base async versions yield once and then throw, so the exception surfaces
                // through the returned task when awaited rather than at the call.
                await Task.Yield();
                throw new NotImplementedException("该平台不支持异步读取文件");

            }
            public virtual async Task<bool> AsyncReadBytesFromFile(string absolutePathname, Action<byte[]> complete, Action<string> loadError)
            {
                await Task.Yield();
                throw new NotImplementedException("该平台不支持异步读取字节流");
            }
            public virtual async Task<bool> AsyncWriteTextIntoFile(string absolutePathname, string content, Action complete, Action<string> loadError)
            {
                await Task.Yield();
                throw new NotImplementedException("该平台不支持异步写入文件");
            }
            public virtual async Task<bool> AsyncWriteBytesIntoFile(string absolutePathname, byte[] content, Action complete, Action<string> loadError)
            {
                await Task.Yield();
                throw new NotImplementedException("该平台不支持异步写入字节流");
            }
            # endregion

            #region 自动处理结构化数据序列化

            public bool ReadXFormFile<T>(string absolutePathname, out T obj, RalneviaSerializerFormatter formatter)
            {
                // Deserializes only when the text read succeeded; otherwise obj is default and
                // false is returned. Exceptions from the formatter propagate to the caller.
                if (ReadTextFromFile(absolutePathname, out string content))
                {
                    obj = formatter.Deserializer<T>(content);
                    return true;
                }
                obj = default;
                return false;
            }
            public bool WriteXIntoFile<T>(string absolutePathname, T obj, RalneviaSerializerFormatter formatter)
            {
                return WriteTextIntoFile(absolutePathname, formatter.Serializer<T>(obj));
            }
            public async Task<bool> AsyncReadXFormFile<T>(string absolutePathname, Action<T> complete, Action<string> error, RalneviaSerializerFormatter formatter)
            {
                // result turns true only when the handler calls the success callback before its
                // task finishes; the handler's own bool is discarded. Deserialization runs inside
                // that callback, so complete receives a typed object.
                bool result = false;
                await AsyncReadTextFromFile(absolutePathname, s =>
                {
                    result = true;
                    var obj = formatter.Deserializer<T>(s);
                    complete?.Invoke(obj);
                }, error);
                return result;
            }
            public async Task<bool> AsyncWriteXIntoFile<T>(string absolutePathname, T obj, Action complete, Action<string> loadError, RalneviaSerializerFormatter formatter)
            {
                // Same pattern for writes: true only if the handler calls its completion callback
                // before its task finishes.
                bool result = false;
                await AsyncWriteTextIntoFile(absolutePathname, formatter.Serializer<T>(obj), () =>
                {
                    result = true;
                    complete?.Invoke();
                }, loadError);
                return result;
            }
            #endregion

            #region 路径的组合处理
            public virtual string CombinePath(string pathA, string pathB)
            {
                    // The four Combine helpers below call this virtual method, so WebGLHandle's
                    // URI joining also applies to them.
                    return Path.Combine(pathA,pathB);
            }
            public virtual string CombineDataPath(string relativePath)
            {
                return CombinePath(Application.dataPath, relativePath);
            }
            public virtual string CombineStreamingAssets(string relativePath)
            {
                return CombinePath(Application.streamingAssetsPath, relativePath);
            }
            public virtual string CombinePersistentDataPath(string relativePath)
            {
                return CombinePath(Application.persistentDataPath, relativePath);
            }
            public virtual string CombineTemporaryCachePath(string relativePath)
            {
                return CombinePath(Application.temporaryCachePath, relativePath);
            }
            #endregion
        }
        /// <summary>
        /// Serves Windows, macOS and Linux players and editors, six platforms in all, through
        /// System.IO.
        /// </summary>
        public class WindowsHandle : CrossPlatformFileHandle
        {
            /// <summary>
            /// Initialized when the type is first used; on a desktop platform the base constructor
            /// makes it the active handler. ActiveFileHandle's getter reads this field.
            /// </summary>
            public static WindowsHandle handle = new WindowsHandle();

            public WindowsHandle(): base(
                RuntimePlatform.WindowsPlayer, RuntimePlatform.WindowsEditor,
                RuntimePlatform.OSXPlayer, RuntimePlatform.OSXEditor,
                RuntimePlatform.LinuxPlayer, RuntimePlatform.LinuxEditor)
            {
            }

            public override bool ReadTextFromFile(string absolutePathname, out string content)
            {
                // A missing file returns false with empty content and logs nothing; only other
                // read errors are logged.
                if (!File.Exists(absolutePathname)) { content = string.Empty; return false; }
                try
                {
                    content = File.ReadAllText(absolutePathname);
                    return true;
                }
                catch (Exception ex)
                {
                    RalneviaLogger.CCError("无法读取从" + absolutePathname + "读取对象:" + ex.Message);
                    content = string.Empty;
                    return false;
                }
            }

            public override bool ReadBytesFormFile(string absolutePathname, out byte[] content)
            {
                // Failure gives an empty array, never null, so callers can use content without a
                // null check.
                if (!File.Exists(absolutePathname)) { content = Array.Empty<byte>(); return false; }
                try
                {
                    content = File.ReadAllBytes(absolutePathname);
                    return true;
                }
                catch (Exception ex)
                {
                    RalneviaLogger.CCError("无法读取从" + absolutePathname + "读取对象:" + ex.Message);
                    content = Array.Empty<byte>();
                    return false;
                }
            }

            public override bool WriteTextIntoFile(string absolutePathname, string content)
            {
                // Same rules as the static WirteFile: missing folders are created first, outside
                // the try, and write errors are logged and returned as false.
                string folderName = Path.GetDirectoryName(absolutePathname);
                if (!Directory.Exists(folderName))
                    Directory.CreateDirectory(folderName);
                try
                {
                    File.WriteAllText(absolutePathname, content);
                    return true;
                }
                catch (Exception ex)
                {
                    RalneviaLogger.CCError("无法将对象保存到" + absolutePathname + ":" + ex.Message, null);
                    return false;
                }
            }

            public override bool WriteBytesFormFile(string absolutePathname, byte[] content)
            {
                // Mirrors WriteTextIntoFile for bytes; File.WriteAllBytes replaces any existing
                // file.
                string folderName = Path.GetDirectoryName(absolutePathname);
                if (!Directory.Exists(folderName))
                    Directory.CreateDirectory(folderName);
                try
                {
                    File.WriteAllBytes(absolutePathname, content);
                    return true;
                }
                catch (Exception ex)
                {
                    RalneviaLogger.CCError("无法将对象保存到" + absolutePathname + ":" + ex.Message, null);
                    return false;
                }
            }


            public override async Task<bool> AsyncReadTextFromFile(string absolutePathname, Action<string> complete, Action<string> loadError)
            {
                // The file opens on the calling thread, so a missing file throws into the catch,
                // which calls loadError and returns false. Otherwise true is returned and the
                // read's outcome is reported only through the callbacks.
                try
                {
                    string content = string.Empty;
                    using (FileStream file = File.Open(absolutePathname, FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(file))
                        {

                           // The await sits inside both using blocks, so the stream stays open
                           // until the read and its continuation finish.
                           await Task.Factory.StartNew(new Action(() =>
                            {
                                content = sr.ReadToEnd();
                            })).ContinueWith(a =>
                            {
                                // a.Exception is an AggregateException wrapping the read failure,
                                // so loadError receives the wrapper's message.
                                if (a.Exception == null) complete?.Invoke(content); else loadError?.Invoke(a.Exception.Message);
                            });
                        }
                    }
                    return true;
                }
                catch (Exception e) { loadError?.Invoke(e.Message); return false; }
            }

            public override async Task<bool> AsyncReadBytesFromFile(string absolutePathname, Action<byte[]> complete, Action<string> loadError)
            {
                try
                {
                    byte[] content = Array.Empty<byte>();
                    using (FileStream file = File.Open(absolutePathname, FileMode.Open))
                    {
                        using (BinaryReader br = new BinaryReader(file))
                        {
                            await Task.Factory.StartNew(new Action(() =>
                            {
                                // Reads file.Length bytes in one call, so the buffer matches the
                                // file's size when read; the flow otherwise matches the text
                                // version.
                                content = br.ReadBytes((int)file.Length);
                            })).ContinueWith(a =>
                            {
                                if (a.Exception == null) complete?.Invoke(content); else loadError?.Invoke(a.Exception.Message);
                            });
                        }
                    }
                    return true;
                }
                catch (Exception e) { loadError?.Invoke(e.Message); return false; }
            }

            public override async Task<bool> AsyncWriteTextIntoFile(string absolutePathname, string content, Action complete, Action<string> loadError)
            {
                try
                {
                    string folderName = Path.GetDirectoryName(absolutePathname);
                    if (!Directory.Exists(folderName))
                        Directory.CreateDirectory(folderName);
                    // FileMode.Create truncates an existing file or creates a new one; the folder
                    // is created inside the try here, so those errors also reach loadError.
                    using (FileStream file = File.Open(absolutePathname,FileMode.Create))
                    {
                        using(StreamWriter sw = new StreamWriter(file))
                        {
                            await Task.Factory.StartNew(new Action(() =>
                            {
                                sw.Write(content);
                            })).ContinueWith(a =>
                            {
                                if (a.Exception == null) complete?.Invoke(); else loadError?.Invoke(a.Exception.Message);
                            });
                        }
                    }
                    return true;
                }
                catch (Exception e) { loadError?.Invoke(e.Message); return false; }
            }

            public override async Task<bool> AsyncWriteBytesIntoFile(string absolutePathname, byte[] content, Action complete, Action<string> loadError)
            {
                try
                {
                    string folderName = Path.GetDirectoryName(absolutePathname);
                    if (!Directory.Exists(folderName))
                        Directory.CreateDirectory(folderName);
                    using (FileStream file = File.Open(absolutePathname, FileMode.Create))
                    {
                        using (BinaryWriter bw = new BinaryWriter(file))
                        {
                            await Task.Factory.StartNew(new Action(() =>
                            {
                                // BinaryWriter.Write(byte[]) writes the raw bytes with no length
                                // prefix, so the file holds exactly content and
                                // AsyncReadBytesFromFile reads it back whole.
                                bw.Write(content);
                            })).ContinueWith(a =>
                            {
                                if (a.Exception == null) complete?.Invoke(); else loadError?.Invoke(a.Exception.Message);
                            });
                        }
                    }
                    return true;
                }
                catch (Exception e) { loadError?.Invoke(e.Message); return false; }
            }
        }

        /// <summary>
        /// Browser handler: reads go through the WebFileLoader global instance from SingleMonoBase,
        /// writes call the Download plugin function, and paths are joined as URIs.
        /// </summary>
        public class WebGLHandle: CrossPlatformFileHandle
        {
            #region AccessFromBrowser

            /// <summary>
            /// "__Internal" binds to a function linked into the WebGL build itself, such as a
            /// JavaScript library plugin, so it can be called only in that build.
            /// </summary>
            [DllImport("__Internal")]
            static extern void Download(string base64str, string fileName);
            #endregion

            public static WebGLHandle handle = new WebGLHandle();
            /// <summary>
            /// Shared fallback used by every instance whose Timeout is negative.
            /// </summary>
            public static float GlobalTimeout = 10;
            public float Timeout = -1;
            /// <summary>
            /// Example: Timeout -1 gives GlobalTimeout, 10 by default; Timeout 3 gives 3; Timeout 0
            /// stays 0, since only negative values fall back.
            /// </summary>
            float timeout => Timeout >= 0 ? Timeout : GlobalTimeout;

            public WebGLHandle(): base(RuntimePlatform.WebGLPlayer)
            {
                // During the static initializer handle is still null, so that first instance
                // claims it; later instances leave it alone.
                if (handle == null) handle = this;
            }
            
            public override bool ReadTextFromFile(string absolutePathname, out string content)
            {
                bool waitFlag = false;
                string result = string.Empty;
                // DirectlyLoadFile gets three callbacks: success stores the text, failure logs it,
                // and the third sets waitFlag when loading finishes.
                SingleMonoBase<WebFileLoader>.GlobalInstance.DirectlyLoadFile(absolutePathname, s => { result = s; }, s => { RalneviaLogger.CCError("WebGl文件同步加载失败：" + s); }, () => waitFlag = true);
                // The load finishes in a later frame, which cannot come while this call holds the
                // main thread, so an unfinished load reports failure instead of waiting.
                if (!waitFlag) 
                {
                    Debug.LogWarning("警告:极度非常无论如何都不建议在WebGl端使用同步文件读取方式，当前已让渡主线程控制权");
                    System.Threading.Thread.Sleep(0);
                }
                // content holds what the success callback stored so far, empty otherwise; the bool
                // mirrors waitFlag, not whether the load succeeded.
                content = result;
                return waitFlag;
            }

            public override bool WriteTextIntoFile(string absolutePathname, string content)
            {
                // true is returned as soon as the plugin call returns; nothing reports whether the
                // browser saved the data.
                Download(content, absolutePathname);
                return true;
            }

            public override async Task<bool> AsyncReadTextFromFile(string absolutePathname, Action<string> complete, Action<string> loadError)
            {
                bool waitFlag = false;
                bool result = false;
                // result is set only by the success callback, so an error or an unfinished load
                // leaves it false.
                SingleMonoBase<WebFileLoader>.GlobalInstance.DirectlyLoadFile(absolutePathname,s=> { result = true; complete?.Invoke(s); },loadError,()=> waitFlag = true);
                // Waits for the finish flag with the effective timeout; the lambda supplies the
                // message text handed to WaitUntil.
                await MacroAsync.WaitUntil(new Func<bool>(() => waitFlag), () => "WebGl文件读取失败", timeout);               
                return result;
            }

            public override async Task<bool> AsyncWriteTextIntoFile(string absolutePathname, string content, Action complete, Action<string> loadError)
            {
                
                bool result = false;
                Download(content, absolutePathname);
                // The download starts synchronously; the 10-millisecond delay only moves complete
                // into a later continuation.
                await Task.Delay(10);
                complete?.Invoke();
                return result;
            }

            public override string CombinePath(string pathA, string pathB)
            {
                try
                {
                    // The slash makes the base a directory for URI resolution: a base ending in
                    // /StreamingAssets joined with "data/a.json" gives
                    // .../StreamingAssets/data/a.json, whereas without it the last segment would
                    // be replaced, giving .../data/a.json. An absolute pathB replaces the base
                    // entirely.
                    if (!pathA.EndsWith("/")) pathA += "/";
                    Uri result = new Uri(new Uri(pathA, UriKind.Absolute), new Uri(pathB, UriKind.RelativeOrAbsolute));
                    Debug.Log($"Web路径拼接处理结果浏览：{pathA}\n{pathB}\n{result}\n");
                    return result.ToString();
                }
                catch (UriFormatException e)
                {
                    // A base that is not an absolute URI raises UriFormatException, which is
                    // logged and turned into an empty string.
                    RalneviaLogger.CCError("Web路径拼接失败: " + e.Message);
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// Contract between objects and strings: binary formats must encode to text, because
        /// handlers store the result through their text methods unchanged.
        /// </summary>
        public abstract class RalneviaSerializerFormatter
        {
            /// <summary>
            /// Each subclass declares its own static formatter field that hides this one, so
            /// JsonSerializerFormatter.formatter and BinarySerializerFormatter.formatter are
            /// separate from this field.
            /// </summary>
            public static RalneviaSerializerFormatter formatter;
            /// <summary>
            /// Defaults to Bin, the enum's first member, on any formatter that does not assign it.
            /// </summary>
            public FileStreamType fileStreamType;
            public abstract string Serializer<T>(T target);
            public abstract string Serializer(object target);
            public abstract T Deserializer<T>(string content);
            public abstract object Deserializer(System.Type type, string content);
            protected RalneviaSerializerFormatter() { }
        }

        public class JsonSerializerFormatter : RalneviaSerializerFormatter
        {
            /// <summary>
            /// One shared instance, but formatting and setting are public instance fields, so
            /// changing them here affects every caller using this instance.
            /// </summary>
            public static JsonSerializerFormatter formatter = new JsonSerializerFormatter();
            public Formatting formatting = Formatting.Indented;
            /// <summary>
            /// Same values as DefaultJsonSetting but a separate object per formatter, so editing
            /// one leaves the other unchanged.
            /// </summary>
            public JsonSerializerSettings setting = new JsonSerializerSettings()
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = null,
                    SerializeCompilerGeneratedMembers = false,
                    IgnoreSerializableInterface = false,
                    IgnoreSerializableAttribute = false
                },
                DefaultValueHandling = DefaultValueHandling.Include,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            public override string Serializer<T>(T target)
            {
                // typeof(T) is passed as the declared root type; with type-name handling left at
                // its default, this gives the same text as the object overload.
                return JsonConvert.SerializeObject(target, typeof(T), formatting, setting);
            }

            public override string Serializer(object target)
            {
                return JsonConvert.SerializeObject(target, formatting, setting);
            }

            public override T Deserializer<T>(string content)
            {
                return JsonConvert.DeserializeObject<T>(content, setting);
            }
            public override object Deserializer(System.Type type, string content)
            {
                return JsonConvert.DeserializeObject(content,type, setting);
            }
        }
        /// <summary>
        /// Serializes with BinaryFormatter and Base64-encodes the bytes, so every object in the
        /// graph must be marked [Serializable].
        /// </summary>
        public class BinarySerializerFormatter : RalneviaSerializerFormatter
        {
            public static byte[] GetDataSerializedByteStream<T>(T obj)
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                byte[] result;
                using (MemoryStream ms = new MemoryStream())
                {
                    bf.Serialize(ms, obj);
                    // ToArray copies only the bytes written, not the stream's spare capacity.
                    result = ms.ToArray();
                }
                return result;
            }
            public static object GetObjectDeserializerByteStream(byte[] stream)
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                object result;
                using (MemoryStream ms = new MemoryStream(stream))
                {
                    // The stream records the types it holds, so the returned object's type comes
                    // from the data, not from the caller.
                    result = bf.Deserialize(ms);
                }
                return result;
            }
            public static BinarySerializerFormatter formatter = new BinarySerializerFormatter();
            public override string Serializer<T>(T target)
            {
                // Example: bytes 00 01 02 encode as "AAEC"; every 3 bytes become 4 characters, so
                // the text is about a third longer than the raw stream.
                return Convert.ToBase64String(GetDataSerializedByteStream(target));
            }

            public override string Serializer(object target)
            {
                return Convert.ToBase64String(GetDataSerializedByteStream(target));
            }

            public override T Deserializer<T>(string content)
            {
                // A stored object of another type makes this cast throw InvalidCastException.
                return (T)GetObjectDeserializerByteStream(Convert.FromBase64String(content));
            }
            public override object Deserializer(System.Type type, string content)
            {
                // The type argument is not used; the stream alone decides the result's type.
                return GetObjectDeserializerByteStream(Convert.FromBase64String(content));
            }
        }
        /// <summary>
        /// Bin is 0 and therefore the default value; String is 1.
        /// </summary>
        public enum FileStreamType
        {
            Bin,
            String,
        }
    }
#endregion
}
