/*
 * Declares concrete serializable UnityEvent subclasses with fixed argument types, so Unity can
 * serialize them; WWWDataDriver raises the string and Texture2D ones.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace DranoBex.Runtime.Type.Base
{
    [Serializable] public class BaseEvent : UnityEvent { }
    [Serializable] public class FloatBaseEvent : UnityEvent<float> { }
    [Serializable] public class BoolEvent : UnityEvent<bool> { }
    [Serializable] public class StringEvent : UnityEvent<string> { }
    [Serializable] public class StringBoolEvent : UnityEvent<string, bool> { }
    [Serializable] public class Texture2DEvent : UnityEvent<Texture2D> { }
}
