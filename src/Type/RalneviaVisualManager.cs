/*
 * Builds reflection data for fields marked with RalneviaVisualFieldsAttribute. Init scans every
 * type in every loaded assembly and stores a VisualClass per type. A VisualClass wraps each marked
 * field in a VisualField. A VisualField reads and writes either the field itself or a field nested
 * inside it, reached through the dotted path in the attribute's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace DranoBex.Runtime.Type
{
    /// <summary>
    /// 仅用于提示并在工具链在显示，没有实际功能，若想禁止工具链编辑，请在最后加上一个readonly
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class RalneviaVisualFieldsAttribute : Attribute
    {
        public string name;
        public string hierarchy;
        public int preorder;
        public System.Type overrideType;
        /// <summary>
        /// name may be dotted: its first part is used as the field name, and the remaining parts
        /// name nested fields inside the marked field's type.
        /// </summary>
        public RalneviaVisualFieldsAttribute(string name, string hierarchy = "", int preorder = 0, System.Type overrideType = null)
        {
            this.name = name;
            this.hierarchy = hierarchy;
            this.preorder = preorder;
            this.overrideType = overrideType;
        }
    }

    public static class RalneviaVisualManager
    {
        /// <summary>
        /// One entry per type, filled by Init or AddVisualClass.
        /// </summary>
        private static Dictionary<System.Type, VisualClass> infoDictionary = new Dictionary<System.Type, VisualClass>();
        public class VisualClass
        {
            public System.Type Type { get => type; }
            
            private System.Type type;
            private VisualField[] fields;
            /// <summary>
            /// Throws when a marked field's member path is invalid, because the VisualField
            /// constructor does.
            /// </summary>
            public VisualClass(System.Type type)
            {
                this.type = type;
                var fieldList =     new List<VisualField>();
                var fieldInfos =    GetValidAttributes<RalneviaVisualFieldsAttribute>(type).ToArray();
                foreach (var field in fieldInfos)
                {
                    if(!GetField(field, out var visualField))continue;
                    var fieldName = GetFieldName(visualField, out var memberLink);
                    var vField = new VisualField(field, fieldName, memberLink);
                    fieldList.Add(vField);
                }
                fields = fieldList.ToArray();
            }
            private bool GetField(FieldInfo field, out RalneviaVisualFieldsAttribute visualField)
            {
                visualField = field.GetCustomAttribute<RalneviaVisualFieldsAttribute>();
                return visualField != null;
            }
            private string GetFieldName(RalneviaVisualFieldsAttribute visualField, out string[] memberLink)
            {
                // Example: "Pos.x" returns "Pos" with memberLink ["x"]. A name without a dot
                // returns itself with memberLink null.
                var members = visualField.name.Split('.');
                memberLink = null;
                if (members.Length > 1)
                {
                    memberLink = new string[members.Length - 1];
                    Array.Copy(members, 1, memberLink, 0, memberLink.Length);
                }
                return members[0];
            }
        }
        public class VisualField
        {
            private FieldInfo field;
            private string name;
            private string[] memberNameStack;
            private FieldInfo memberField = null;
            public VisualField(FieldInfo field, string name, string[] memberStack)
            {
                this.field = field;
                this.name = name;
                memberNameStack = memberStack;
                // When the last name of the path is not found, GetFieldMemberInfo returns false
                // and the constructor throws.
                if (memberStack != null && memberStack.Length != 0)
                    if(!GetFieldMemberInfo(field, out memberField, memberStack))
                        throw new ArgumentException("成员名称有误");
            }
            /// <summary>
            /// Each step looks up the next name on the current field's type, instance fields only,
            /// public or non-public. result ends as the innermost field.
            /// </summary>
            private bool GetFieldMemberInfo(FieldInfo field, out FieldInfo result, params string[] member)
            {
                result = field;
                for (int i = 0; i < member.Length; i++)
                {
                    result = result.FieldType.GetField(member[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
                return result != null;
            }
            /// <summary>
            /// obj is the object holding the marked field; with a member path, the path is walked
            /// from there to the object holding the innermost field.
            /// </summary>
            public object GetValue(object obj)
            {
                // The innermost field is read from the object returned by GetMemberOwner.
                if(memberField != null)return memberField.GetValue(GetMemberOwner(obj));
                return field.GetValue(obj);
            }
            public void SetValue(object obj, object value)
            {
                if(memberField != null)SetMemberValue(field, obj, 0, value);
                else field.SetValue(obj, value);
            }
            /// <summary>
            /// Each object on the path is written back into its holder, so a struct on the path
            /// keeps the change.
            /// </summary>
            private void SetMemberValue(FieldInfo owner, object obj, int depth, object value)
            {
                // Trace for path ["pos", "x"] on field f: inner = f.GetValue(obj); pos is not
                // last, so recurse with owner pos on inner; there x.SetValue(pos value, value),
                // then pos is written back into inner and f back into obj. GetValue returns a
                // boxed copy of a struct, so these write-backs carry the change up.
                var inner = owner.GetValue(obj);
                var next = owner.FieldType.GetField(memberNameStack[depth], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (depth == memberNameStack.Length - 1) next.SetValue(inner, value);
                else SetMemberValue(next, inner, depth + 1, value);
                owner.SetValue(obj, inner);
            }
            /// <summary>
            /// Stops one name short of the end, because the last name is the field to read from the
            /// returned object.
            /// </summary>
            private object GetMemberOwner(object obj)
            {
                var owner = field;
                obj = field.GetValue(obj);
                for (int i = 0; i < memberNameStack.Length - 1; i++)
                {
                    owner = owner.FieldType.GetField(memberNameStack[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    obj = owner.GetValue(obj);
                }
                return obj;
            }
        }
        /// <summary>
        /// Starts from an empty dictionary. When GetTypes or a VisualClass constructor throws, the
        /// error is logged and the rest of that assembly is skipped.
        /// </summary>
        public static void Init()
        {
            infoDictionary.Clear();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                try
                {
                    var types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        AddVisualClass(type);
                    }
                }
                catch(Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                }
            }
        }
        /// <summary>
        /// Dictionary.Add throws for a type already present. A VisualClass is built even for types
        /// without marked fields.
        /// </summary>
        public static void AddVisualClass(System.Type type)
        {
            var v = new VisualClass(type);
            infoDictionary.Add(type, v);
        }
        /// <summary>
        /// 筛选出有XericVisualFieldsAttribute特性的字段
        /// </summary>
        private static IEnumerable<FieldInfo> GetValidAttributes<T>(System.Type type)where T : Attribute
        {
            // Only instance fields, public and non-public, are considered; static fields are not.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.GetCustomAttribute<T>() != null);
        }


    }
}
