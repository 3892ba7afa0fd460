// Stand-in for the Unity engine (no Unity here): LayerMask, a 32-bit layer set.
using System;
using System.Runtime.Serialization;

namespace UnityEngine
{
    [Serializable, DataContract]
    public partial struct LayerMask
    {
        [DataMember(Name = "value")] int mask;
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
    }
}
