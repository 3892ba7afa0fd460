/*
 * Wraps one named method, found by reflection on a type or on an object, and calls it with
 * arguments supplied at run time. Initialize resolves the target type, and FindFunc gathers every
 * overload with that name whose static-ness matches the wire: static methods for a type, instance
 * methods for an object. Call then picks the first gathered overload whose parameter types exactly
 * equal the arguments' runtime types, and invokes it on the held instance or on no instance. The
 * Invoke overloads pass a fixed number of dynamic arguments on to Call.
 */
using System;
using System.Linq;
using System.Reflection;

namespace DranoBex.Runtime.Type.PremadeFunction
{
    public class PremadeFunctionJumpWire
    {
        System.Type type;
        object instance;
        string funcName;
        MethodInfo[] methods;
        /// <summary>
        /// Returns false at once when the return type differs; otherwise the arguments are checked
        /// as in the overload below.
        /// </summary>
        public static bool MatchMethodByParams(MethodInfo info,System.Type resultType,params object[] methodParams) {
            if(info.ReturnParameter.ParameterType != resultType)return false;
            return MatchMethodByParams(info,methodParams);
        }
        public static bool MatchMethodByParams<T>(MethodInfo info, params object[] methodParams){
            if (info.ReturnParameter.ParameterType != typeof(T)) return false;
            return MatchMethodByParams(info, methodParams);
        }
        /// <summary>
        /// Reads each argument's runtime type, so every argument must be non-null.
        /// </summary>
        public static bool MatchMethodByParams(MethodInfo info,params object[] methodParams)
        {
            return MatchMethodByTypes(info,methodParams.Select(p=>p.GetType()).ToArray());
        }
        public static bool MatchMethodByTypes<T>(MethodInfo info, System.Type resultType, params System.Type[] types)
        {
            if (info.ReturnParameter.ParameterType != resultType) return false;
            return MatchMethodByTypes(info, types);
        }
        public static bool MatchMethodByTypes<T>(MethodInfo info, params System.Type[] types)
        {
            if (info.ReturnParameter.ParameterType != typeof(T)) return false;
            return MatchMethodByTypes(info, types);
        }
        /// <summary>
        /// Needs equal counts and exact type equality at each position: arguments (1, "a") give
        /// (Int32, String), which match M(int, string) but not M(long, string) or M(object,
        /// string).
        /// </summary>
        public static bool MatchMethodByTypes(MethodInfo info, params System.Type[] types)
        {
            return info.GetParameters().Length == types.Length && info.GetParameters().Zip(types, (a, b) => (a.ParameterType, b)).All(l => l.Item1 == l.Item2);
        }
        /// <summary>
        /// Static-ness depends only on whether an instance was given, and FindFunc uses it to
        /// filter the candidate methods.
        /// </summary>
        bool IsStaticFunction => instance == null;
        bool IsInstanceFunction => instance != null;
        public PremadeFunctionJumpWire(object instance, string funcName)
        {
            Initialize(null, instance, funcName);
        }
        public PremadeFunctionJumpWire(System.Type type,string funcName)
        {
            Initialize(type, null, funcName);
        }
        public void Initialize(System.Type type,object instance,string funcName)
        {
            // When no type is given, the instance's runtime type is used, so methods declared on a
            // subclass are found as well.
            this.type = type != null ? type : instance.GetType();
            this.instance = instance;
            this.funcName = funcName;
            if (this.type == null) throw new ArgumentNullException("程序跳线类型为空");
            // The lookup runs during construction, so an unknown name fails here rather than on
            // the first call.
            FindFunc();
        }
        public void FindFunc()
        {
            // Takes public and non-public members; the name and static filters on the next line
            // narrow these to the candidate overloads.
            methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            methods = methods.Where(m=>m.Name==funcName && m.IsStatic == IsStaticFunction).ToArray();
            if (methods.Length == 0) throw new ArgumentNullException("程序跳线目标为空(" + funcName + ")");
        }
        public bool Call(out object result,params object[] args)
        {
            // Takes the first matching overload in reflection order. When none matches, it returns
            // false with a null result, which tells a miss apart from a method that returned null
            // or void.
            var func = methods.FirstOrDefault(m => MatchMethodByParams(m, args));
            if (func != null)
            {
                result = func.Invoke(IsStaticFunction ? null : instance, args);
                return true;
            }
            result = null;
            return false;
        }
        /// <summary>
        /// Unlike the out overload, a null return here cannot tell a missing overload from a method
        /// that returned null or void.
        /// </summary>
        public object Call(params object[] args)
        {
            var func = methods.FirstOrDefault(m => MatchMethodByParams(m, args));
            if (func != null)
            {
                return func.Invoke(IsStaticFunction ? null : instance, args);
            }
            return null;
        }
        /// <summary>
        /// Each Invoke passes its arguments on to Call and returns null when no overload matches.
        /// </summary>
        public object Invoke(dynamic arg0)
        {
            return Call(arg0);
        }
        public object Invoke(dynamic arg0, dynamic arg1)
        {
            return Call(arg0, arg1);
        }
        public object Invoke(dynamic arg0, dynamic arg1, dynamic arg2)
        {
            return Call(arg0, arg1, arg2);
        }
        public object Invoke(dynamic arg0, dynamic arg1, dynamic arg2, dynamic arg3)
        {
            return Call(arg0, arg1, arg2, arg3);
        }
        public object Invoke(dynamic arg0, dynamic arg1, dynamic arg2, dynamic arg3, dynamic arg4)
        {
            return Call(arg0, arg1, arg2, arg3, arg4);
        }
        public object Invoke(dynamic arg0, dynamic arg1, dynamic arg2, dynamic arg3, dynamic arg4, dynamic arg5)
        {
            return Call(arg0, arg1, arg2, arg3, arg4, arg5);
        }
        public object Invoke(dynamic arg0, dynamic arg1, dynamic arg2, dynamic arg3, dynamic arg4, dynamic arg5, dynamic arg6)
        {
            return Call(arg0, arg1, arg2, arg3, arg4, arg5, arg6);
        }
        public object Invoke(dynamic arg0, dynamic arg1, dynamic arg2, dynamic arg3, dynamic arg4, dynamic arg5, dynamic arg6, dynamic arg7)
        {
            return Call(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7);
        }
        public object Invoke(dynamic arg0, dynamic arg1, dynamic arg2, dynamic arg3, dynamic arg4, dynamic arg5, dynamic arg6, dynamic arg7, dynamic arg8)
        {
            return Call(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
        }
        public object Invoke(dynamic arg0, dynamic arg1, dynamic arg2, dynamic arg3, dynamic arg4, dynamic arg5, dynamic arg6, dynamic arg7, dynamic arg8, dynamic arg9)
        {
            return Call(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);
        }
    }
}
