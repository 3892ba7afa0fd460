/*
 * Base class for the menu attributes. It keeps the slash-separated tag path along with its split
 * segments. From the genericType list it builds one closed type by wrapping each later type around
 * the one before it.
 */
using System;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.CustomEditor.MenuAttribute
{
    using Type = System.Type;

    public abstract class CusMeAttribute : Attribute
    {
        /// <summary>
        /// 此特性的完整内容，包含属性树的每个节点。<br/>
        /// 完整内容以“/”符号作为分隔符，你可以根据本属性对菜单进行排序，并利用其进行Menu列表对象的生成。
        /// </summary>
        public string FullTagPath => _fullTagPath;
        public string[] EachTagPath => _eachTagPath;
        public Type[] GenericType => _genericType;
        public Type IntactType => _intactType;

        private string _fullTagPath = string.Empty;
        private string[] _eachTagPath = Array.Empty<string>();
        private Type[] _genericType = Array.Empty<Type>();
        private Type _intactType = null;

        public CusMeAttribute(string tagName, params Type[] genericType)
        {
            _fullTagPath = tagName;
            // For "Tools/Move/Speed" this gives three segments. A null tagName throws
            // NullReferenceException.
            _eachTagPath = tagName.Split('/');
            _genericType = genericType;
            if (genericType != null && genericType.Length != 0)
            {
                _intactType = genericType[0];
                // For (int, List<>, HashSet<>), this builds HashSet<List<int>>. Each type after
                // the first must be an open generic with exactly one parameter, or MakeGenericType
                // throws. An empty list leaves IntactType null.
                for (int i = 1; i < genericType.Length; i++)
                {
                    _intactType = genericType[i].MakeGenericType(IntactType);
                }
            }
        }
    }
}
