/*
 * Holds a method name, a type and a MethodInfo, and calls the MethodInfo statically with no
 * arguments.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace DranoBex.Runtime.Type
{
    public class StaticFunctionHandles
    {
        string _methodNames;
        System.Type classType;
        MethodInfo classMethodInfo;
        public StaticFunctionHandles()
        {

        }
        public StaticFunctionHandles(System.Type type, string handles)
        {
            _methodNames = handles;
        }
        /// <summary>
        /// Returns without calling when the MethodInfo is null or belongs to an instance method.
        /// </summary>
        void Invoke()
        {
            if(classMethodInfo == null || !classMethodInfo.IsStatic)
                return;
            classMethodInfo.Invoke(null, null);
        }
    }
}
