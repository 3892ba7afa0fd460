/*
 * Routes JSON messages shaped as {EventName, EventData} to named receivers, and keeps a registry
 * of reflected methods that can be called by name. Senders wrap an object with MakeObjectEntry and
 * hand the JSON to the RedirectMessage event. Incoming strings are queued by
 * RedirectReceiverMessage and drained by MainThreadProcessingMessage. That method reads only the
 * event name, then lets every Delegation registered under that name deserialize the payload to its
 * own type. CallableTarget binds a public method by name and parameter types when constructed, and
 * AddCallableFunction and Evocation store and look up these targets in a static dictionary keyed
 * by that name.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

#endregion

namespace DranoBex.Runtime.MacroLibrary
{
    using Type = System.Type;

    #region 自定义消息

    public static class MacroMessage
    {
        /// <summary>
        /// Registrations are kept in insertion order; several may share a name, and all of them
        /// fire for a matching message.
        /// </summary>
        private static List<Delegation> Delegates = new List<Delegation>();
        /// <summary>
        /// RedirectReceiverMessage fills this queue and only MainThreadProcessingMessage empties
        /// it, so queued messages wait until that method is called.
        /// </summary>
        private static Queue<string> messageQueue = new Queue<string>();

        #region 重定向消息

        /// <summary>
        /// Contravariant in T, so a receiver taking a base type can be used where a receiver for a
        /// derived type is expected.
        /// </summary>
        public delegate void ReceiverObject<in T>(T obj);

        public delegate void StringMessage(string message);

        public static event StringMessage RedirectMessage;

        /// <summary>
        /// Registers a handler without a payload. When a message with this name arrives, its data
        /// is ignored and the delegate is called with no arguments. A delegate that takes
        /// parameters throws inside DynamicInvoke, and that error is logged.
        /// </summary>
        public static void RedirectReceiver(this Delegate todo, string name)
        {
            Debug.Log($"响应消息已注册({name})");

            Delegates.Add(new Delegation(name, todo));
        }

        /// <summary>
        /// Registers a typed handler. The message payload is deserialized as T before the call, and
        /// a message whose EventData is missing or fails to convert is logged and skipped.
        /// </summary>
        public static void RedirectReceiver<T>(this ReceiverObject<T> todo, string name)
        {
            Debug.Log($"数据消息已注册({name})");

            Delegates.Add(new Delegation<T>(name, todo));
        }

        public static void RedirectReceiverMessage(string message)
        {
            messageQueue.Enqueue(message);
        }

        public static void MainThreadProcessingMessage()
        {
            while (messageQueue.Count > 0)
            {
                var message = messageQueue.Dequeue();
                
                // The first pass reads only EventName through the non-generic Entry; each matching
                // Delegation parses the typed payload later.
                if (!message.ReceiveExitMessage(out var eventName)) return; // 状态独立消息
                
                bool result = false;

                // Every registration with the same name receives the full JSON string: two
                // receivers named "Save" both get one "Save" message.
                foreach (var delegation in Delegates.Where(a => a.Identify == eventName))
                {
                    result = true;
                    delegation.AutoInvokeMessage(message);
                }

                // A message that no receiver is registered for is logged and dropped.
                if (!result)
                {
                    Debug.LogError("消息栈内不存在名为：" + message + " 的重定向器");
                }
            }
        }

        #endregion

        #region 消息主体化

        /// <summary>
        /// Base shape used to read EventName without knowing the payload type; Newtonsoft ignores
        /// the extra EventData property when it deserializes into this class.
        /// </summary>
        [System.Serializable]
        public class Entry
        {
            public string EventName { get; set; }
        }

        /// <summary>
        /// The full wire format: MakeObjectEntry serializes this class with EventName and
        /// EventData, giving text such as {"EventName":"Save","EventData":{...}}.
        /// </summary>
        [System.Serializable]
        public class Entry<T> : Entry
        {
            public T EventData { get; set; }
        }

        public class Delegation
        {
            public string Identify { get; protected set; }
            public Delegate Delegate { get; protected set; }
            /// <summary>
            /// Passed as the silence flag when the payload is parsed, so while it is false, a
            /// payload that fails to parse is logged.
            /// </summary>
            public bool EnableAutoCast { get; protected set; } = false;

            public Delegation(string name, Delegate todo)
            {
                this.Identify = name;
                this.Delegate = todo;
            }

            /// <summary>
            /// The base version ignores the message text and calls the delegate without arguments;
            /// Delegation&lt;T&gt; overrides it to parse the payload first.
            /// </summary>
            public virtual void AutoInvokeMessage(string context)
            {
                this.Invoke();
            }

            void Invoke()
            {
                try
                {
                    // DynamicInvoke wraps a handler's exception in TargetInvocationException.
                    // Catching it here keeps one failing handler from stopping the others
                    // registered under the same name.
                    this.Delegate?.DynamicInvoke();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        public class Delegation<T> : Delegation
        {
            public Delegation(string name, ReceiverObject<T> todo) : base(name, todo) { }

            public override void AutoInvokeMessage(string context)
            {
                // Only a payload that parses to a non-null T reaches the handler.
                if (context.ReceiveExitMessage(out T target, EnableAutoCast))
                {
                    Invoke(target);
                }
            }

            void Invoke(T obj)
            {
                try
                {
                    this.Delegate?.DynamicInvoke(obj);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        /// <summary>
        /// Produces indented JSON for display. If serialization fails, it returns text naming the
        /// object and the exception instead of throwing.
        /// </summary>
        public static string GetSafetyMessage(this object target)
        {
            try
            {
                return JsonConvert.SerializeObject(target, Formatting.Indented);
            }
            catch (Exception e)
            {
                string targetName = target == null ? "Null Object" : target.ToString();

                return $"对象 {targetName} 无法通过序列化发送，原因是：{e}";
            }
        }

        public static string MakeObjectEntry<T>(this T target, string title)
        {
            var entry = new Entry<T>
            {
                EventName = title,
                EventData = target
            };

            return JsonConvert.SerializeObject(entry);
        }

        public static void SendEntryMessage(this string message)
        {
            // With no subscribers nothing happens; the string is not queued locally.
            RedirectMessage?.Invoke(message);
        }

        public static void SendEntryMessage<T>(this T target, string title)
        {
            SendEntryMessage(target.MakeObjectEntry(title));
        }

        /// <summary>
        /// Returns false with an empty name for malformed JSON or the literal null, after logging
        /// the raw data.
        /// </summary>
        public static bool ReceiveExitMessage(this string data, out string eventName) // 状态独立消息
        {
            try
            {
                var entry = JsonConvert.DeserializeObject<Entry>(data);

                if (entry == null) throw new Exception("给定数据内容无法处理为对象");

                eventName = entry.EventName;

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"无法识别的EntryMessage：{e.Message}\r\n{data}\r\n{e.StackTrace}");

                eventName = String.Empty;

                return false;
            }
        }

        public static bool ReceiveExitMessage<T>(this string data, out T target, bool silence = false)
        {
            try
            {
                var entry = JsonConvert.DeserializeObject<Entry<T>>(data);

                if (entry == null) throw new Exception("给定数据内容无法处理为封装器");

                target = entry.EventData;

                // A missing or JSON-null EventData counts as failure for reference types. For a
                // value type T, a missing field gives default and still succeeds: with T as int, a
                // missing EventData returns true with 0.
                if (target == null) throw new Exception("给定数据内容无法处理为对象");

                return true;
            }
            catch (Exception e)
            {
                if (!silence) Debug.LogError($"消息在具体辨识时发生报错：{e}");

                target = default;

                return false;
            }
        }

        /// <summary>
        /// Returns the whole Entry&lt;concreteClassType&gt; object, not only EventData, so callers
        /// read EventData from it through the constructed type.
        /// </summary>
        public static bool ReceiveExitMessage(this string data, Type concreteClassType, out object target)
        {
            // 动态创建泛型类型 Entry<ConcreteClassType>
            var specialClassType = typeof(Entry<>);
            // concreteClassType must be valid as a generic argument; MakeGenericType runs outside
            // the try, so its exceptions reach the caller.
            var genericType = specialClassType.MakeGenericType(concreteClassType);

            try
            {
                // 使用动态类型进行反序列化
                target = JsonConvert.DeserializeObject(data, genericType);

                if (target == null) throw new Exception("给定数据内容无法处理为封装器");

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"消息在具体辨识时发生报错：{e}");

                target = null;

                return false;
            }
        }

        #endregion

        #region 继承方法

        /// <summary>
        /// The method is resolved once, at construction. GetRuntimeMethod searches public instance
        /// and static methods, inherited ones included, for the given name and parameter types, and
        /// yields null if none matches; Invoke then throws.
        /// </summary>
        public class CallableTarget
        {
            private MethodInfo methodInfo;
            private Type[] parameterTypes;
            private object[] parameters;
            internal string name;
            /// <summary>
            /// Stays null for the Type-based constructors, so those can only invoke static methods.
            /// </summary>
            private object instance;

            public CallableTarget(object target, string name)
            {
                this.name = name;
                instance = target;
                parameterTypes = Array.Empty<Type>();
                parameters = Array.Empty<object>();
                Type type = target.GetType();

                methodInfo = type.GetRuntimeMethod(name, parameterTypes);
            }

            public CallableTarget(object target, string name, params Type[] paramaeters)
            {
                this.name = name;
                instance = target;
                parameterTypes = paramaeters;
                // Initial arguments come from MacroReflection.GetDefaultExpressionValue for each
                // type; TrySetParameters can replace them before Invoke.
                parameters = paramaeters.Select(a => MacroReflection.GetDefaultExpressionValue(a)).ToArray();
                Type type = target.GetType();

                methodInfo = type.GetRuntimeMethod(name, paramaeters);
            }

            public CallableTarget(object target, string name, params object[] parameterValues)
            {
                this.name = name;
                instance = target;
                // Parameter types are taken from the runtime types of the given values, so a null
                // value throws here.
                parameterTypes = parameterValues.Select(a => a.GetType()).ToArray();
                parameters = parameterValues;
                Type type = target.GetType();

                methodInfo = type.GetRuntimeMethod(name, parameterTypes);
            }

            public CallableTarget(Type type, string name)
            {
                this.name = name;
                parameterTypes = Array.Empty<Type>();
                parameters = Array.Empty<object>();

                methodInfo = type.GetRuntimeMethod(name, parameterTypes);
            }

            public CallableTarget(Type type, string name, params Type[] paramaeters)
            {
                this.name = name;
                parameterTypes = paramaeters;
                parameters = paramaeters.Select(a => MacroReflection.GetDefaultExpressionValue(a)).ToArray();

                methodInfo = type.GetRuntimeMethod(name, paramaeters);
            }

            public CallableTarget(Type type, string name, params object[] parameterValues)
            {
                this.name = name;
                parameterTypes = parameterValues.Select(a => a.GetType()).ToArray();
                parameters = parameterValues;

                methodInfo = type.GetRuntimeMethod(name, parameterTypes);
            }

            public object Invoke()
            {
                // A method with no parameters is invoked with null arguments; otherwise the stored
                // array is passed as it is.
                return parameterTypes.Length != 0 ? methodInfo.Invoke(instance, parameters) : methodInfo.Invoke(
                    instance,
                    null);
            }

            public bool TrySetParameters(params object[] parameterValues)
            {
                // Targets without parameters reject new values. Otherwise values are copied by
                // position, so parameterValues must be at least as long as the method's parameter
                // list; any extra entries are ignored.
                if (parameterTypes.Length == 0) return false;

                for (int i = 0; i < parameters.Length; i++)
                {
                    parameters[i] = parameterValues[i];
                }

                return true;
            }
        }

        private static Dictionary<string, CallableTarget> callableDictionary = new Dictionary<string, CallableTarget>();

        public static void AddCallableFunction(CallableTarget callableTarget)
        {
            // Keyed by method name, so adding a second target with the same name throws
            // ArgumentException, even if its parameter types differ.
            callableDictionary.Add(callableTarget.name, callableTarget);
        }

        /// <summary>
        /// Returns null when no target is registered under the name.
        /// </summary>
        public static CallableTarget Evocation(string name)
        {
            if (TryEvocation(name, out var callableTarget))
            {
                return callableTarget;
            }
            return null;
        }

        public static bool TryEvocation(string name, out CallableTarget callable)
        {
            return callableDictionary.TryGetValue(name, out callable);
        }

        public static bool RemoveEvocation(string name)
        {
            return callableDictionary.Remove(name);
        }

        #endregion
    }

    #endregion
}
