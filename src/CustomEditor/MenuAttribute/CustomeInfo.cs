/*
 * Binds a target object to one of its fields and the menu attribute found on that field.
 * FieldValue reads or writes the field on that object through reflection.
 */
using System;
using System.Reflection;

namespace DranoBex.Runtime.CustomEditor.MenuAttribute
{
    public class CustomeInfo
    {
        public object target;
        public FieldInfo Field;
        public CusMeAttribute Attribute;

        /// <summary>
        /// Both accessors throw InvalidOperationException when target or Field is null. The setter
        /// also relies on FieldInfo.SetValue, which rejects a value that cannot be assigned to the
        /// field's type.
        /// </summary>
        public object FieldValue
        {
            get
            {
                if (target == null)
                    throw new InvalidOperationException("自制菜单属性需要一个有效的实例目标");
                if (Field == null)
                    throw new InvalidOperationException("自制菜单属性需要有效的属性信息");
                return Field.GetValue(target);
            }
            set
            {
                if (target == null)
                    throw new InvalidOperationException("自制菜单属性需要一个有效的实例目标");
                if (Field == null)
                    throw new InvalidOperationException("自制菜单属性需要有效的属性信息");
                Field.SetValue(target, value);
            }
        }

        public CustomeInfo(FieldInfo fieldInfo, CusMeAttribute attribute, object target)
        {
            this.target = target;
            Field = fieldInfo;
            Attribute = attribute;
        }
    }
}
