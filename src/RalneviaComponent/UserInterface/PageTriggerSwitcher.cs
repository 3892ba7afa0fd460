/*
 * Holds settings editable in the inspector: a list of transforms, two regular-expression path
 * patterns, each with a flag saying whether matches map onto a list, a key name, and a flag
 * marking the key target as a delegate. Its OnValidate and Awake methods contain no code.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DranoBex.Runtime.CustomEditor;

namespace DranoBex.Runtime.RalneviaComponent.UserInterface
{
    public class PageTriggerSwitcher : UnityEngine.MonoBehaviour
    {
        [Rename("切换内容")]
        public List<UnityEngine.Transform> SwitchContent = new List<UnityEngine.Transform>();

        [Rename("成员路径(对象)")]
        public string switchObjectPath = @"^.*[Tt]oggle[Gg]roup.*$";
        /// <summary>
        /// Each read builds a new Regex from the current pattern, so edits take effect on the next
        /// access, and an invalid pattern throws ArgumentException at that point.
        /// </summary>
        private Regex _switchObjectRegex => new Regex(switchObjectPath);

        [Rename("切换成员是列表对应")]
        public bool isSwitchObjectList = true;

        [Rename("成员路径(成员)")]
        public string switchMemberPath = @"ToggleGroup/m_Toggles";
        /// <summary>
        /// Built fresh on each read in the same way, from switchMemberPath.
        /// </summary>
        private Regex _switchMemberRegex => new Regex(switchMemberPath);

        [Rename("切换开关是列表对应")]
        public bool isSwitchMemberList = true;

        [Rename("关键字名称")]
        public string keyName = "m_IsOn";

        [Rename("关键目标为委托")]
        public bool isKeyDelegate = false;

        protected void OnValidate()
        {
        }

        private void Awake()
        {
        }
    }
}
