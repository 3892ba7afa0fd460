/*
 * An empty MonoBehaviour subclass that declares no members.
 */
using System;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.Weakly
{
    public class MacroMonoBehaviour : MonoBehaviour
    {
    }
}
