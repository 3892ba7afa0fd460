/*
 * Holds, per closed type T, shared empty collections and lazily built default values in static
 * members, so every user of Empty<int>, for example, gets the same instances. Target is built once
 * through GetDefaultValue, and DefaultList rebuilds its cached list only when a different length
 * is asked for.
 */
using System.Collections.Generic;
using System.Reflection;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.Base
{
    public class Empty<T>
    {
        public static List<T> List { get; } = new List<T>();
        public static LinkedList<T> LinkedList { get; } = new LinkedList<T>();
        public static HashSet<T> HashSet { get; } = new HashSet<T>();

        static T target;
        public static T Target
        {
            get
            {
                // For a non-nullable value type this test is always false, so Target returns
                // default(T) without calling GetDefaultValue. A null result is tried again on the
                // next read.
                if (target == null)
                    target = GetDefaultValue();
                return target;
            }
        }
        public static T Null
        {
            get
            {
                return default;
            }
        }

        public static List<T> LastDefaultList = new List<T>();
        public static List<T> DefaultList(int length = 0)
        {
            // A call with the same length as the cached list returns that same shared list, so
            // changes one caller makes show up for the next.
            if (LastDefaultList.Count == length)
                return LastDefaultList;
            else
            {
                LastDefaultList = new List<T>(length);
                for (int i = 0; i < length; i++)
                {
                    T _value = MacroReflection.OverridingInstance<T>();
                    MacroReflection.OverridingConvert(MacroReflection.GetDefaultBNNTarget(_value, 1), out _value);
                    LastDefaultList.Add(_value);
                }

                return LastDefaultList;
            }
        }
        private static T GetDefaultValue()
        {
            object _value = MacroReflection.CreateInstance<T>();
            if (MacroReflection.OverridingConvert<T>(_value, out T instance))
            {
                foreach (FieldInfo _field in typeof(T).GetFields())
                {
                    if (_field.FieldType.IsClass)
                        continue;
                    object _defaultValue = MacroReflection.GetDefaultValue(_field.FieldType);
                    _field.SetValue(instance, _defaultValue);
                }

                return instance;
            }
            else
                return default;
        }
    }
    public class Empty { }
}
