/*
 * Holds two kinds of static configuration: a URI table whose entries can refer to one another
 * through placeholders, and a set of named object slots. TryGetUri finds a Path entry by name and
 * hands its address to TryGetAddress, which replaces one {Scheme:x} or {Host:x} placeholder per
 * call and recurses until none is left; Uri.TryCreate then builds the result. The table lives in
 * the static uriConfig, which ReadUriConfigFile replaces and SaveUriConfigFile writes as JSON
 * under streaming assets. The object slots sit in a hash set keyed on name and type, changed
 * through the static Add, Set and Remove methods.
 */
using static DranoBex.Runtime.MacroLibrary.MacroFile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace DranoBex.Runtime.MacroLibrary
{
	using Type = System.Type;

	public static class MacroConfig
	{

		#region URI
		/// <summary>
		/// File name only; the save and read methods join it to the streaming-assets folder before
		/// use.
		/// </summary>
		public static string uriConfigFile = "UriConfig.json";
		/// <summary>
		/// Built-in table used until ReadUriConfigFile succeeds; the bare strings become UriMap
		/// entries named "undefined" through the implicit conversion, so they are reached by index,
		/// while the Path entry is reached by the name "test".
		/// </summary>
		public static URIConfig uriConfig = new URIConfig()
		{

			Scheme = new List<URIConfig.UriMap>
			{
				"http://",
				"https://",
				"ftp://",
				"sftp://",
				"mailto:someone@example.com?",
				"telnet://"
			},
			Host = new List<URIConfig.UriMap>
			{
				"{Scheme:0}10.10.0.72:80/",
			},
			Path = new List<URIConfig.UriMap>
			{
				new URIConfig.UriMap("test","{Host:0}Test"),
			},
		};
		[Serializable]
		public class URIConfig
		{
			public string info_zhcn = "Scheme里填入协议，Host里填入主机名，Path里填入最终路径。";
			[Serializable]
			public class UriMap
			{
				public string name;
				public string address;
				public UriMap(string name, string address)
				{
					this.name = name;
					this.address = address;
				}

				/// <summary>
				/// Returns the address of the first entry whose name matches exactly, or an empty
				/// string when none does; in TryGetAddress that string turns back into a UriMap
				/// through the implicit conversion.
				/// </summary>
				public static string FindAddress(List<UriMap> content, string name)
				{
					UriMap uri = content.FirstOrDefault(a => string.Equals(a.name, name));
					if (uri != null) return uri;
					return string.Empty;
				}
				public static implicit operator string(UriMap map)
				{
					return map.address;
				}
				/// <summary>
				/// Entries made from plain strings all share the name "undefined", so a lookup by
				/// that name returns only the first of them.
				/// </summary>
				public static implicit operator UriMap(string address)
				{
					return new UriMap("undefined", address);
				}
			}
			public List<UriMap> Scheme = new List<UriMap>();
			public List<UriMap> Host = new List<UriMap>();
			public List<UriMap> Path = new List<UriMap>();
			/// <summary>
			/// The lazy first group stops the match at the first placeholder; group 2 is the list
			/// name, group 3 the index or name, and group 4 the rest of the text, which may hold
			/// more placeholders. Matching is case-sensitive, so "{scheme:0}" stays as literal
			/// text.
			/// </summary>
			private static Regex uriPlaceholderRegex = new Regex(@"(.*?)\{(Scheme|Host):(.*?)\}(.*)");
			/// <summary>
			/// 此方法将尝试找到此路径的URI
			/// </summary>
			/// <param name="name"></param>
			/// <param name="uri"></param>
			/// <returns></returns>
			/// <exception cref="ArgumentNullException"></exception>
			public bool TryGetUri(string name, out Uri uri)
			{
				// Only the Path list is searched here, by exact name; Scheme and Host are reached
				// only through placeholders inside the address.
				UriMap uriPath = Path.FirstOrDefault(a => string.Equals(a.name, name));
				uri = null;
				if (uriPath == null) return false;
				else if (TryGetAddress(uriPath.address, out string response))
				{
					// RelativeOrAbsolute lets a resolved address without a scheme still succeed,
					// as a relative Uri.
					if (Uri.TryCreate(response, UriKind.RelativeOrAbsolute, out uri))
					{
						return true;
					}
				}
				return false;
			}
			/// <summary>
			/// 根据文本解析URI占位符，请将Path写入可通过名称进行检索的状态
			/// </summary>
			/// <param name="address"></param>
			/// <returns></returns>
			public bool TryGetAddress(string address, out string result)
			{
				// Because the recursive call below checks each intermediate result, an address
				// made of a single placeholder that resolves to an empty string also throws here.
				if (string.IsNullOrEmpty(address)) throw new ArgumentNullException("路径地址为空");

				Match match = uriPlaceholderRegex.Match(address);
				result = address;
				if (!match.Success)
					return true;
				// A non-negative number is used as an index when it is in range; otherwise, as for
				// any non-numeric identifier, it is looked up as an entry name. For example,
				// {Host:7} with two hosts searches for a host named "7" and inserts an empty
				// string if none exists.
				string identifier = match.Groups[3].Value;
				var isNumber = int.TryParse(identifier, out int index);
				UriMap uriMap;
				switch (match.Groups[2].Value.ToLower())
				{
					case "scheme":
						if (isNumber && 0 <= index)
						{
							uriMap = index >= Scheme.Count ? UriMap.FindAddress(Scheme, identifier) : Scheme[index];
							result = match.Groups[1].Value + uriMap + match.Groups[4].Value;
						}
						else
						{
							uriMap = UriMap.FindAddress(Scheme, identifier);
							result = match.Groups[1].Value + uriMap + match.Groups[4].Value;
						}
						break;
					case "host":
						if (isNumber && 0 <= index)
						{
							uriMap = index >= Host.Count ? UriMap.FindAddress(Host, identifier) : Host[index];
							result = match.Groups[1].Value + uriMap + match.Groups[4].Value;
						}
						else
						{
							uriMap = UriMap.FindAddress(Host, identifier);
							result = match.Groups[1].Value + uriMap + match.Groups[4].Value;
						}
						break;
					default:
						Debug.LogWarning("未知标识符" + match.Groups[2].Value + ",已忽略处理");
						result = match.Groups[1].Value + match.Groups[4].Value;
						break;
				}
				return TryGetAddress(result, out result);
			}
		}
		/// <summary>
		/// The complete callback gets true from the success action and false after the error is
		/// logged; the task's result comes from the file handler.
		/// </summary>
		public static async Task<bool> SaveUriConfigFile(Action<bool> complete)
		{
			return await CrossPlatformFileHandle.ActiveFileHandle.AsyncWriteXIntoFile(CrossPlatformFileHandle.ActiveFileHandle.CombineStreamingAssets(uriConfigFile), uriConfig, () =>
			{
				complete?.Invoke(true);
			}, a =>
			{
				Debug.LogError(a);
				complete?.Invoke(false);
			}, JsonSerializerFormatter.formatter);
		}
		/// <summary>
		/// 读取URI配置文件
		/// </summary>
		/// <returns></returns>
		public static async Task<bool> ReadUriConfigFile(Action<bool> complete)
		{
			// On success the whole static uriConfig is replaced by the loaded object rather than
			// merged with the built-in table.
			return await CrossPlatformFileHandle.ActiveFileHandle.AsyncReadXFormFile(CrossPlatformFileHandle.ActiveFileHandle.CombineStreamingAssets(uriConfigFile), (URIConfig obj) =>
			{
				uriConfig = obj;
				complete?.Invoke(true);
			}, a =>
			{
				Debug.LogError(a);
				complete?.Invoke(false);
			}, JsonSerializerFormatter.formatter);
		}
		#endregion
		#region OK
		/// <summary>
		/// Set membership uses ObjectKeyPairConfig equality, which compares name and stored type
		/// together. One name can therefore hold several entries of different types, while adding
		/// an entry with the same name and type keeps the existing one.
		/// </summary>
		private readonly static HashSet<ObjectKeyPairConfig> dynamicObjectKeyPairConfig = new HashSet<ObjectKeyPairConfig>();
		public static void AddDynamicOK(string key, object target)
		{
			dynamicObjectKeyPairConfig.Add(new ObjectKeyPairConfig(key, target));
		}
		public static void RemoveDynamicOK(string key)
		{
			// Removes every entry with this name, whatever its type.
			dynamicObjectKeyPairConfig.RemoveWhere(a => ObjectKeyPairConfig.Equaled(a, key));
		}
		public static void RemoveDynamicOK(ObjectKeyPairConfig target)
		{
			dynamicObjectKeyPairConfig.Remove(target);
		}
		public static bool SetDynamicOK(string key, object target)
		{
			// When several entries share the name, only the first one the set enumerates is
			// changed; false means no entry has the name.
			var ok = dynamicObjectKeyPairConfig.FirstOrDefault(a => ObjectKeyPairConfig.Equaled(a, key));
			if (ok != null)
			{
				return ok.SetValue(target);
			}
			return false;
		}

		[Serializable]
		public class ObjectKeyPairConfig : IEquatable<ObjectKeyPairConfig>
		{
			public static bool Equaled(ObjectKeyPairConfig ok, string key)
			{
				return string.Equals(ok.Name, key);
			}
			public string Name;
			bool isStaticType = false;
			bool isNull = true;
			public object Value;
			Type type;
			/// <summary>
			/// Records the runtime type of a non-null target; a null target leaves the type unset,
			/// so the entry only equals other untyped entries of the same name.
			/// </summary>
			public ObjectKeyPairConfig(string key, object target)
			{
				Name = key;
				Value = target;
				isNull = target == null;
				if (!isNull)
				{
					type = target.GetType();
				}
			}
			/// <summary>
			/// The value comes from MacroReflection.OverridingInstance for the given type, and the
			/// entry is flagged non-null whatever that returns.
			/// </summary>
			public ObjectKeyPairConfig(string key, Type type)
			{
				Name = key;
				Value = MacroReflection.OverridingInstance(type);
				isNull = false;
				this.type = type;
			}
			public ObjectKeyPairConfig(string key)
			{
				Name = key;
				isNull = true;
			}
			public virtual object GetValue()
			{
				// After SetNull the stored Value is kept, only hidden; a later SetValue clears the
				// flag.
				return isNull ? null : Value;
			}
			/// <summary>
			/// 获取本质的泛型数据
			/// </summary>
			/// <typeparam name="T"></typeparam>
			/// <returns></returns>
			public virtual T GetValue<T>()
			{
				// A stored value that isn't a T makes the cast throw InvalidCastException; a
				// null-flagged entry returns default(T) instead.
				return isNull ? default : (T)Value;
			}
			/// <summary>
			/// 设置数据
			/// </summary>
			/// <param name="value"></param>
			/// <returns></returns>
			public virtual bool SetValue(object value)
			{
				// Every constructor leaves isStaticType false, so any value is accepted and the
				// type check is skipped; storing null flags the entry as null. The recorded type
				// is not updated, so the entry keeps its place in the hash set.
				if (!isStaticType || EqualityComparer<Type>.Default.Equals(type, value.GetType()))
				{
					Value = value;
					isNull = value == null;
					return true;
				}
				return false;
			}
			public virtual void SetNull()
			{
				isNull = true;
			}
			public override int GetHashCode()
			{
				// Hashes on Name only, which agrees with Equals because equal entries always share
				// a name.
				return Name.GetHashCode();
			}
			public override bool Equals(object obj)
			{
				return obj is ObjectKeyPairConfig o && Equals(o);
			}

			public bool Equals(ObjectKeyPairConfig other)
			{
				return Name == other.Name && EqualityComparer<Type>.Default.Equals(type, other.type);
			}
			public override string ToString()
			{
				return string.Format("{0}:({1})", Name, Value);
			}

			public static bool operator ==(ObjectKeyPairConfig left, ObjectKeyPairConfig right)
			{
				// The default comparer deals with nulls before calling Equals, so either side may
				// be null.
				return EqualityComparer<ObjectKeyPairConfig>.Default.Equals(left, right);
			}

			public static bool operator !=(ObjectKeyPairConfig left, ObjectKeyPairConfig right)
			{
				return !(left == right);
			}
		}
		#endregion
	}

}
