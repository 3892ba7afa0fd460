/*
 * Guards delegate calls against running again while they are already running. The newer
 * InvokeConservative keys a shared flag dictionary by the name GetDelegateFullName builds, sets
 * the flag before calling every entry of the invocation list, and clears it afterwards;
 * FixDelegateFlag clears a flag by hand. The obsolete overloads keep the same guard as a state
 * inside a caller-owned int, read and written through MacroMath.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DranoBex.Runtime.MacroLibrary {
    public static class MacroEvent {
        /// <summary>
        /// 每一个Delegate都会拥有一个Flag,描述该delegate是否已经被invoke
        /// </summary>
        public static readonly Dictionary<string, bool> DelegateFlagSet = new Dictionary<string, bool>();

        /// <summary>
        /// 返回当前场合Delegate的名称
        /// </summary>
        public static string GetDelegateFullName<T>(this T @delegate) where T : System.Delegate {
            // Example: an instance method Run on type Game.Loop in assembly Core gives
            // Core::Game.Loop.Run.
            var declaringType = @delegate.Method.DeclaringType;
            var assemName = declaringType.Assembly.GetName().Name;
            var fullname = declaringType.FullName;
            var name = @delegate.Method.Name;
            // Built from the method the delegate calls (the last one of a multicast), so each
            // delegate has its own flag.
            return assemName + "::" + fullname + "." + name;
        }

        /// <summary>
        /// 重置事件标识,确保事件总会被触发一次
        /// </summary>
        public static void FixDelegateFlag<T>(this T @delegate) where T : System.Delegate {
            var name = GetDelegateFullName(@delegate);
            // Only a name already seen is reset; unknown names stay absent, which
            // InvokeConservative treats the same as false.
            if (DelegateFlagSet.ContainsKey(name))
                DelegateFlagSet[name] = false;
        }

        /// <summary>
        /// 触发执行一个委托,但是谨慎确保只被执行一次,如果弹簧上倾了,那么会跳过执行
        /// </summary>
        public static bool InvokeConservative(this Action invokedEvent, bool fromReturnZero = false) {
            if (invokedEvent is null) return false;

            var myname = invokedEvent.GetDelegateFullName();
            // A caller passing true bypasses the flag check for this delegate.
            if (!fromReturnZero)
            {
                if (DelegateFlagSet.TryGetValue(myname, out var running))
                {
                    // A true flag means this method is still mid-invocation, for example because
                    // it raised itself again, so the nested call is skipped.
                    if (running) return false;
                    DelegateFlagSet[myname] = true;
                }
                else DelegateFlagSet.Add(myname, true);
            }

            // Each Action entry is invoked directly; other delegates go through DynamicInvoke with
            // no arguments.
            foreach (var item in invokedEvent.GetInvocationList()) {
                if (item is Action action) {
                    action();
                    continue;
                }

                item.DynamicInvoke(Array.Empty<object>());
            }
            // If any entry throws, this line is not reached and the flag stays true, so later
            // calls return false until FixDelegateFlag clears it.
            DelegateFlagSet[myname] = false;

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Obsolete("尝试使用新的谨慎调用")]
        public static bool InvokeConservative(this Action invokedEvent, int sign, ref int register) {

            // A set state for sign in register means this call is nested inside one already
            // running, so it returns false without invoking.
            if (MacroMath.GetByteState(register, sign)) return false;
            MacroMath.SetByteState(ref register, sign, true);
            invokedEvent?.Invoke();
            MacroMath.SetByteState(ref register, sign, false);
            return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Obsolete("尝试使用新的谨慎调用")]
        public static bool InvokeConservative<T1>(this Action<T1> invokedEvent, T1 input, int sign, ref int register) {
            if (MacroMath.GetByteState(register, sign)) return false;
            MacroMath.SetByteState(ref register, sign, true);
            invokedEvent?.Invoke(input);
            MacroMath.SetByteState(ref register, sign, false);
            return true;
        }

        private class ConservativeManager {
            /// <summary>
            /// Maps each delegate's hash code to the order in which it was first seen.
            /// </summary>
            Dictionary<int, int> EventIndex;
            List<int> eventRegister;

            public ConservativeManager() {
                EventIndex = new Dictionary<int, int>();
                eventRegister = new List<int>();
            }

            public void InvokeConservative(Delegate targetevent) {
                var hash = targetevent.GetHashCode();
                int index = 0;
                // A hash not yet present gets the next ordinal, the current count; a repeated hash
                // keeps its first ordinal.
                if (!EventIndex.TryGetValue(hash, out index)) EventIndex.Add(hash, EventIndex.Count);

                // DynamicInvoke is given no arguments, so it fits delegates that take no
                // parameters.
                targetevent.DynamicInvoke();
            }
        }

    }
}
