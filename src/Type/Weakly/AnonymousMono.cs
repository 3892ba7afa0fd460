using System;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.Weakly
{
#if ILRuntime
#else


    public class AnonymousMono : MonoBehaviour
    {
        [Serializable]
        public class AnonyObject
        {
            [SerializeField]
            private string name;

            public virtual string Name { get => name; set => name = value; }

            [SerializeField]
            private object value;

            public virtual object Value { get => value; set => this.value = value; }

            [SerializeField]
            private AnonymousMono parent;
            public virtual AnonymousMono Parent { get => parent; set => parent = value; }

            public AnonyObject(AnonymousMono parent, string name)
            {
                this.parent = parent;
                this.name = name;
            }

            public override string ToString() => string.Format("{0}::{1} = {2}", parent.name, name, value);
            // Another entry is equal when it has the same name and value; any other object is
            // compared with the value.
            public override bool Equals(object obj) => obj is AnonyObject other ? name == other.name && Equals(value, other.value) : Equals(value, obj);
            public override int GetHashCode() => name.GetHashCode();
        }

        [Serializable]
        public class AnonyField : AnonyObject
        {
            [SerializeField]
            private System.Type type;

            public AnonyField(AnonymousMono parent, string name, object value) : base(parent, name)
            {
                //  界面展示不做任何处理，为空就展示为空

                Value = value;
            }
        }

        [Serializable]
        public class AnonyMethod : AnonyObject
        {
            [SerializeField]
            private Action<AnonyMethod> mainFunc;

            public AnonyMethod(AnonymousMono parent, string name, Action<AnonyMethod> action) : base(parent, name)
            {
                mainFunc = action;
            }
        }

        public System.Collections.Generic.List<AnonyObject> MembersAndMethods;
    }
#endif
}
