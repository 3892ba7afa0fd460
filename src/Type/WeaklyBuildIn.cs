using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type
{
    //扩展方法确认类是否为空
    public static class WeaklyMonoBaseExtend
    {
        /// <summary>
        /// `is null` is a plain reference check that bypasses UnityEngine.Object's overloaded ==,
        /// so a destroyed but still referenced component counts as not null here.
        /// </summary>
        public static bool IsNull(this WeaklyMonoBase wmb) { return wmb is null; }
        public static bool IsNotNull(this WeaklyMonoBase wmb) { return !IsNull(wmb); }

        public static bool IsNull(this MonoBehaviour mb) { return mb is null; }
        public static bool IsNotNull(this MonoBehaviour mb) { return !IsNull(mb); }

    }
    public class WeaklyObject
    {
        
        #region -- C#运算符重载

        /// <summary>
        /// Equals defers to object, so == compares references unless a subclass overrides Equals.
        /// </summary>
        public override bool Equals(object obj) => base.Equals(obj);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => base.ToString();

        #endregion

        // 最妙的方法： 有参数依旧为默认方法，右边没参数，自动转换为左边判空
        public static bool operator ==(WeaklyObject lhs, WeaklyObject rhs)
        {
            //  for unity engine ， object.xxx 会直接调用Unity对象重载对象的实现而不先判空

            //  直接rhs == null 会因为 lhs = null 时会进入调用自己的， ToString 、 GetHashCode 、Equals

            if (rhs is null)
                return lhs is null;


            // Only reached with a non-null rhs; a non-null lhs goes through the virtual Equals.
            return lhs is not null && lhs.Equals(rhs);
        }
        // 两个运算符必须成对实现
        public static bool operator !=(WeaklyObject lhs, WeaklyObject rhs) => !(lhs == rhs);



        //  重载隐式类型转换
        public static implicit operator bool(WeaklyObject lhs) { return lhs != null; }

    }
}
