/*
 * Gives enum-keyed bit flags for guarding program flow, plus a list of actions to invoke together.
 * ProgramFlowSecurity keeps two int bitmasks: one for sections that are started and finished, and
 * one for steps meant to run once. Each enum value is turned into an int and used as a mask.
 * ProgramFlowSecurityExtend keeps actions without duplicates and invokes them in order. It stops
 * calling an action after that action throws, or after a do-once action has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type;
using static UnityEngine.Debug;

namespace DranoBex.Runtime.Security
{
    /// <summary>
    /// 一个备选的程序控制流程工具箱
    /// </summary>
    public class ProgramFlowSecurity : WeaklyObject
    {
        int conservativeFlag;
        int DoOnceFlag;

        public ProgramFlowSecurity()
        {
            conservativeFlag = 0;
            DoOnceFlag = 0;
        }

        /// <summary>
        /// The enum's value is the mask; with values like 1, 2 and 4 each site has its own bit, so
        /// site 4 turns 0b0001 into 0b0101.
        /// </summary>
        public void Start<T>(T site) where T : struct, Enum => conservativeFlag |= Convert.ToInt32(site);
        public void Finish<T>(T site) where T : struct, Enum => conservativeFlag &= ~Convert.ToInt32(site);

        /// <summary>
        /// 会在影响并判断到流程控制标志是否允许访问，允许访问时，设置键位并返回True;
        /// 如果已经访问了这个键位返回false
        /// </summary>
        public bool TryStart<T>(T site) where T : struct, Enum
        {
            // Returns false while the site's bits are set, so a second TryStart fails until Finish
            // clears them.
            if (GetFlag(site)) return false;
            Start(site);
            return true;
        }

        /// <summary>
        /// 在判断到允许访问会设置键位，并返回True;
        /// </summary>
        public bool DoOnceStart<T>(T site) where T : struct, Enum
        {
            // Works like TryStart but on the separate do-once mask, which only ResetDoOnce clears.
            if (GetDoOnce(site)) return false;
            DoOnceFlag |= Convert.ToInt32(site);
            return true;
        }

        /// <summary>
        /// 重置仅执行一次控制标志
        /// </summary>
        public void ResetDoOnce<T>(T site) where T : struct, Enum => DoOnceFlag &= ~Convert.ToInt32(site);

        /// <summary>
        /// 检查指示是否已经访问
        /// </summary>
        bool GetFlag<T>(T site) where T : struct, Enum => (conservativeFlag & Convert.ToInt32(site)) > 0;
        /// <summary>
        /// The test is &gt; 0, so a site whose value is 0 never counts as set.
        /// </summary>
        bool GetDoOnce<T>(T site) where T : struct, Enum => (DoOnceFlag & Convert.ToInt32(site)) > 0;
    }

    public class ProgramFlowSecurityExtend : WeaklyObject
    {
        /// <summary>
        /// Each entry pairs an action with its do-once choice and a Conservate flag that marks it
        /// as skipped.
        /// </summary>
        public class DelegateExtensibleFlag
        {
            public Action Event;
            public bool Doonce;
            public bool Conservate;
            public DelegateExtensibleFlag(Action action, bool doonce = false)
            {
                Event = action;
                Doonce = doonce;
                Conservate = false;
            }

            public override bool Equals(object obj)
            {
                // Entries are equal when their delegates are equal, so a new entry built from the
                // same action matches a stored one.
                if (obj is DelegateExtensibleFlag other) return other.Event == Event;
                return false;
            }

            public override int GetHashCode()
            {
                return Event.GetHashCode();
            }
        }

        List<DelegateExtensibleFlag> delegateList = new List<DelegateExtensibleFlag>();
        public event Action ExtensibleDelegation
        {
            add
            {
                // Adding an action already in the list does nothing, so each action is stored
                // once.
                if (!DelegateContains(value))
                    DelegateAdd(value);
            }
            remove
            {
                DelegateRemove(value);
            }
        }

        public DelegateExtensibleFlag DelegateFind(Action action) => delegateList.Where(a => a.Event == action).FirstOrDefault();
        public bool DelegateContains(Action action) => DelegateFind(action) != null;
        public void DelegateAdd(Action action, bool doonce = false) => delegateList.Add(new DelegateExtensibleFlag(action, doonce));
        /// <summary>
        /// List.Remove uses the Equals above, so the first entry with this action is removed,
        /// whatever its do-once setting.
        /// </summary>
        public bool DelegateRemove(Action action) => delegateList.Remove(new DelegateExtensibleFlag(action));

        public ProgramFlowSecurityExtend() { }
        public void InvokedAllDelegate()
        {
            for (int i = 0; i < delegateList.Count; i++)
            {
                // A delegate that threw once, or a do-once delegate that ran, is skipped from then on.
                if (delegateList[i].Conservate) continue;
                try
                {
                    delegateList[i].Event();
                    // After a successful call, a do-once entry becomes skipped and a normal entry
                    // stays active.
                    delegateList[i].Conservate = delegateList[i].Doonce;
                }
                catch (Exception e)
                {
                    // The exception is logged instead of rethrown, so the remaining actions still
                    // run.
                    delegateList[i].Conservate = true;
                    Debug.LogError(e);
                }
            }
        }

    }

    public class ProgramFlowSecuttyContract : WeaklyObject
    {
    }
}
