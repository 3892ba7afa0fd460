/*
 * Extends the generic dictionary with a TryGetValue that handles string keys and values as
 * encrypted text. On construction, the shared static aesKey is set from the local IPv4 address
 * whenever IPHelper reports one. When both type arguments are string, the given key is decrypted
 * with aesKey and looked up. If that key is found, the stored value is decrypted and returned. In
 * every other case it falls back to a plain lookup.
 */
using System.Net;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace System.Collections.Gerneic
{
    [Obsolete]
    internal class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : class where TValue : class
    {
        public static string aesKey = string.Empty;

        public Dictionary()
        {
            // aesKey is static, so each new instance overwrites the key used by all instances.
            if (DranoBex.Runtime.MachineID.IPHelper.GetLocalHostIpv4(out IPAddress localAddress)) aesKey = localAddress.ToString();
        }

        /// <summary>
        /// Decided only by the type arguments, so it gives the same answer for every call on a
        /// given closed type.
        /// </summary>
        public static bool CheckIsString() => typeof(TKey) == typeof(string) && typeof(TValue) == typeof(string);

        public new void Add(TKey key, TValue value)
        {
            base.Add(key, value);
        }

        public new bool TryGetValue(TKey key, out TValue value)
        {
            if (CheckIsString())
            {
                Debug.Log("是字符类型");
                // The incoming key is decrypted first, so lookups expect encrypted text while
                // stored keys are plain.
                MacroReflection.OverridingConvert<TKey>(SerializerHelper.CompressHelper.AESHelper.DecryptStringAES(key as string, aesKey), out TKey decryptedKey);
                if (base.TryGetValue(decryptedKey, out TValue storedValue))
                {
                    MacroReflection.OverridingConvert<TValue>(SerializerHelper.CompressHelper.AESHelper.DecryptStringAES(storedValue as string, aesKey), out value);
                    Debug.Log("查找成功");
                    return true;
                }
            }
            // Also reached when the decrypted key is missing, so the raw key is then tried as is.
            return base.TryGetValue(key, out value);
        }
    }
}
