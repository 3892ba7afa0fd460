/*
 * A reflection toolkit that finds members carrying a given attribute, reads and writes fields or
 * properties by name, calls methods by name, creates instances and copies member values in and out
 * as name/value pairs. A call by name goes through GetFirstVisibilityMethod to choose an overload;
 * MethodTypeCheck then vets the arguments and converts them in place, and OverridingInvoke builds
 * the final argument list, filling gaps from parameter defaults. Reads and writes by name go
 * through ApplyToSoftInterface, which tries a field before a property. The binding-flag fields,
 * the cached void type and the AssemblyOrder lookup table are the shared static state, and all of
 * it is set at type initialisation and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;
using Component = UnityEngine.Component;
using Random = System.Random;

namespace DranoBex.Runtime.MacroLibrary
{
    using Type = System.Type;

    /// <summary>
    /// EditorBrowsable(Never) hides the class from editor completion lists, but every public member
    /// can still be called.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]

    public static class MacroReflection
    {
        /// <summary>
        /// Assembly.Location is the path of the file the assembly was loaded from.
        /// </summary>
        public static string GetAssemblyLocationName(Type type) => type.Assembly.Location;
        /// <summary>
        /// Looks the key up in AssemblyOrder. When the key is absent, TryGetValue leaves assembly
        /// null and the method returns false.
        /// </summary>
        internal static bool TryGetAssembly(string order,out string assembly) 
        {
            if (AssemblyOrder.TryGetValue(order, out assembly)) return true; 
            else return false;
        }             
        /// <summary>
        /// A new value is built on every access, and it is the same combination as
        /// AllVisibilityMembers. Without FlattenHierarchy, lookups that use these flags do not see
        /// static members declared on base types.
        /// </summary>
        public static BindingFlags RuntimeFlags=>BindingFlags.Static|BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public;
            
        /// <summary>
        /// Type.GetType resolves a name that is not assembly-qualified against this library's
        /// assembly and the core library, not against the assembly that called this method.
        /// </summary>
        public static Type GetType(string typeName, bool throwOnError=false, bool ignoreCase=false) {
            return Type.GetType(typeName, throwOnError, ignoreCase);
        }
        /// <summary>
        /// Returns the assembly-qualified name, which Type.GetType can resolve again from any
        /// assembly.
        /// </summary>
        public static string GetFullTypeName (Type type) 
        { 
            return type.AssemblyQualifiedName; 
        }
        public static IEnumerable<(FieldInfo field, T attribute)> GetTargetRuntimeFieldsAttribute<T>(this object target)where T:Attribute
        {
            // This method is an iterator, so the null check only runs when enumeration starts, not
            // at the call.
            if (target == null) throw new ArgumentNullException(nameof(target));
            // GetRuntimeFields returns public and non-public fields, both instance and static,
            // including compiler-generated backing fields.
            foreach (FieldInfo curFieldInfo in target.GetType().GetRuntimeFields()) {
                // GetCustomAttribute(Type) throws AmbiguousMatchException when a member carries
                // more than one attribute of type T.
                var atb = curFieldInfo.GetCustomAttribute(typeof(T));
                if (atb == null) continue;
                yield return (curFieldInfo, (T)atb);                
            }         
        }
        public static IEnumerable<(PropertyInfo, T)> GetTargetRuntimePropertiesAttribute<T>(this object target) where T : Attribute        
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            foreach (PropertyInfo curPropertyInfo in target.GetType().GetRuntimeProperties()) {
                var atb = curPropertyInfo.GetCustomAttribute(typeof(T));
                if (atb == null) continue;
                yield return (curPropertyInfo, (T)atb);                
            }            
        }
        public static IEnumerable<(MethodInfo, T)> GetTargetRuntimeMethodsAttribute<T>(this object target) where T : Attribute
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            // GetRuntimeMethods also returns property and event accessors such as get_X, so
            // attributes placed on those accessors are reported here too.
            foreach (MethodInfo curMethodInfo in target.GetType().GetRuntimeMethods())
            {
                var atb = curMethodInfo.GetCustomAttribute(typeof(T));
                if (atb == null) continue;
                yield return (curMethodInfo, (T)atb);
            }            
        }
        public static IEnumerable<(EventInfo, T)> GetTargetRuntimeEventsAttribute<T>(this object target) where T : Attribute
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            foreach (EventInfo curEventInfo in target.GetType().GetRuntimeEvents())
            {
                var atb = curEventInfo.GetCustomAttribute(typeof(T));
                if (atb == null) continue;
                yield return (curEventInfo, (T)atb);
            }            
        }
        public static IEnumerable<(object, T)> GetTargetRuntimeFieldsValueWithAttribute<T>(this object target) where T : Attribute 
        {
            // The values are read lazily, when the sequence is enumerated, so they reflect the
            // target's state at that time. Static fields are read with the target ignored.
            return target
                .GetTargetRuntimeFieldsAttribute<T>()
                .Select(a => (a.Item1.GetValue(target), a.Item2));
        }
        public static IEnumerable<(object, T)> GetTargetRuntimePropertiesValueWithAttribute<T>(this object target) where T : Attribute 
        {
            return target
                .GetTargetRuntimePropertiesAttribute<T>()
                .Select(a => (a.Item1.GetValue(target), a.Item2));
        }        
        public static float GetFloatValue(this MemberInfo info,object obj) {
            switch (info) {
                // Convert.ToSingle turns a null value into 0f and throws InvalidCastException for
                // a value that does not implement IConvertible.
                case FieldInfo fieldInfo: return Convert.ToSingle(fieldInfo.GetValue(obj));
                case PropertyInfo propertyInfo: return Convert.ToSingle(propertyInfo.GetValue(obj));
                // Methods, events and other member kinds yield 0 rather than an error.
                default: return 0f;
            }
        }
        public static int GetIntValue(this MemberInfo info, object obj) {
            switch (info) {
                // Convert.ToInt32 rounds to the nearest even number: a double of 2.5 gives 2 and
                // 3.5 gives 4. A value outside the int range throws OverflowException.
                case FieldInfo fieldInfo: return Convert.ToInt32(fieldInfo.GetValue(obj));
                case PropertyInfo propertyInfo: return Convert.ToInt32(propertyInfo.GetValue(obj));
                default:return 0;
            }
        }
        public static bool CheckFunction(this object obj, string funcName)
        {
            // The object's runtime type is used, so a null obj throws NullReferenceException.
            return CheckFunction(obj.GetType(), funcName);
        }
        public static bool CheckFunction(Type type, string funcName)
        {
            // GetMembers() without flags sees only public members. A field, property, event or
            // nested type with that exact, case-sensitive name also counts as a match.
            return type.GetMembers().Any(a => string.Equals(a.Name, funcName));
        }
        public static bool OverridingSafeInvoke<T>(Type type, string methodName, out T result, object obj, params object[] parameters)
        {
            // The check can replace entries of parameters with converted values, and the
            // invocation below then receives that same, already converted array.
            if (OverridingMethodCheck(type, methodName, parameters))
            {
                // Only a failed lookup or a failed argument check makes this return false. An
                // exception thrown by the invoked method still propagates to the caller.
                result = OverridingInvoke<T>(type, methodName, obj, parameters);
                return true;
            }
            result = default;
            return false;
        }
        static bool OverridingMethodCheck(Type type, string methodName, params object[] parameters)
        {
            // If no method has this name, GetFirstVisibilityMethod logs an error and returns null,
            // and the check then reports false.
            var method = type.GetFirstVisibilityMethod(methodName, ArgumentTypes(parameters));
            return method != null && method.MethodTypeCheck(parameters);
        }        
        /// <summary>
        /// The runtime types of the arguments, a null one read as object.
        /// </summary>
        static Type[] ArgumentTypes(object[] parameters) => parameters?.Select(p => p?.GetType() ?? typeof(object)).ToArray() ?? Type.EmptyTypes;
        /// <summary>
        /// Compares the argument count against the parameter list, then checks each argument that
        /// has a matching parameter. For M(int a, string b = "x") called with {"5"}, the length
        /// check passes because b has a default, and "5" is converted to the int 5 in place.
        /// </summary>
        static bool MethodTypeCheck(this MethodInfo method,params object[] parameters)
        {            
            // A null argument array is treated as zero arguments, so it passes only when every
            // parameter has a default.
            parameters ??= Array.Empty<object>();
            var methodPars = method.GetParameters();
            var lastMethodPar = methodPars.LastOrDefault();
            if (parameters.Length < methodPars.Length)
            {
                for (int i = parameters.Length; i < methodPars.Length; i++)
                {
                    if (!methodPars[i].HasDefaultValue) return false;
                }
            }
            else if (parameters.Length > methodPars.Length)
            {
                // Surplus arguments are allowed only when the last parameter is a params array.
                // The loop below checks just the arguments that line up with declared parameters.
                if (methodPars.Length == 0 || !lastMethodPar.IsDefined(typeof(ParamArrayAttribute), false)) return false;
            }
            for (var i = 0; i < Math.Min(parameters.Length, methodPars.Length); i++)
            {
                var param = methodPars[i];
                var parameterValue = parameters[i];
                // Null is accepted for reference types and Nullable<T>, but rejected for a plain
                // value type such as int.
                if (parameterValue == null)
                {
                    if (param.ParameterType.IsValueType &&
                        Nullable.GetUnderlyingType(param.ParameterType) == null)
                    {
                        return false;
                    }
                }
                // A value that needs a conversion is replaced by the converted one, which the
                // call then receives.
                else if (!IsCompatibleType(ref parameters[i], param.ParameterType)) return false;
            }
            return true;
        }
        /// <summary>
        /// Tries four routes in order: direct assignability, which leaves the value untouched; a
        /// converter on the target type; a converter on the source type; and finally
        /// Convert.ChangeType. For "3" against int?, the Nullable wrapper is removed,
        /// Int32Converter accepts strings, and the value becomes the boxed int 3.
        /// </summary>
        static bool IsCompatibleType(ref object value, Type targetType)
        {
            if (targetType.IsAssignableFrom(value.GetType())) return true;
            // A converter is looked up for the underlying type, because a Nullable<T> parameter
            // accepts a boxed T.
            if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                targetType = Nullable.GetUnderlyingType(targetType);
                if (targetType == null) return false;
            }
            try
            {
                // TypeDescriptor.GetConverter returns a converter for any type, so the
                // CanConvertFrom and CanConvertTo answers decide which route is taken.
                var converter = TypeDescriptor.GetConverter(targetType);
                if (converter.CanConvertFrom(value.GetType())) { value = converter.ConvertFrom(value); return true; }
                converter = TypeDescriptor.GetConverter(value.GetType());
                if (converter.CanConvertTo(targetType)) { value = converter.ConvertTo(value, targetType); return true; }
                // Used as a last trial: if a conversion throws, the catch below reports the value
                // as incompatible.
                value = Convert.ChangeType(value, targetType);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The types array lists parameter types followed by the return type as its last entry. An
        /// empty array stands for "no parameters, void return". For example, {typeof(int),
        /// typeof(void)} matches void M(int).
        /// </summary>
        static bool MethodTypeCheck(this MethodInfo method,params Type[] types)
        {
            if (types.Length == 0) types = new[] { typeof(void) };
            var methodParameters = method.GetParameters();
            var lastIndex = types.Length - 1;
            for (int i = 0; i < methodParameters.Length; i++)
            {
                var par = methodParameters[i];
                // Once the listed parameter types run out, the next method parameter must have a
                // default value, and checking of parameters stops there.
                if (i >= lastIndex)
                {
                    if (!par.HasDefaultValue) return false;
                    break;
                }
                
                // Parameter types must be identical; a derived or convertible type does not match.
                if (par.ParameterType != types[i]) return false;
            }
            var returnType = method.ReturnType;
            // A void method accepts a last entry of either void or null. Any other return type
            // must match its entry exactly.
            if (returnType == typeof(void)) return IsVoidType(types[lastIndex]);
            else return types[lastIndex] == returnType;
        }
        /// <summary>
        /// The method is looked up on obj's runtime type, so obj must not be null. Any result is
        /// discarded.
        /// </summary>
        public static void OverridingInvoke(string methodName, object obj) {
            OverridingInvoke<object>(obj.GetType(), methodName, obj);
        }
        public static void OverridingInvoke(string methodName, object obj, params object[] parameters)
        {
            OverridingInvoke<object>(obj.GetType(), methodName, obj, parameters);
        }
        /// <summary>
        /// K names the type to search, so obj may be null when the method is static.
        /// </summary>
        public static T OverridingInvoke<K, T>(string methodName, object obj, params object[] parameters)
        {
            return OverridingInvoke<T>(typeof(K), methodName, obj, parameters);
        }
        public static T OverridingInvoke<T>(string assembly, string methodName, object obj, params object[] parameters)
        {
            // The string is resolved by Type.GetType from this library's assembly. An unresolved
            // name gives a null type, and GetFirstVisibilityMethod then throws
            // ArgumentNullException.
            return OverridingInvoke<T>(Type.GetType(assembly), methodName, obj, parameters);
        }
        public static void OverridingInvoke<K>(string methodName, object obj, params object[] parameters)
        {
            OverridingInvoke<object>(typeof(K), methodName, obj, parameters);
        }
        public static void OverridingInvoke(string assembly,string methodName, object obj, params object[] parameters)
        {
            OverridingInvoke<object>(Type.GetType(assembly), methodName, obj, parameters);
        }
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        static ResultT OverridingInvoke<ResultT>(Type type, string methodName, object obj, params object[] parameters)
        {
            // The lookup prefers the overload whose parameter types exactly match the arguments'
            // runtime types, with null arguments counted as object.
            var method = type.GetFirstVisibilityMethod(methodName, ArgumentTypes(parameters));
            if (method == null) throw new ArgumentException("方法 " + methodName + " 无法在 " + type.FullName + " 中找到");
            var methodParameters = method.GetParameters();
            // The argument array is sized to the chosen method's parameters. Supplied arguments
            // fill the positions in order, and later positions take their declared defaults; for
            // M(int a, int b = 4) called with {1}, the method receives {1, 4}.
            var invokeParameters = new object[methodParameters.Length];
            var notNullParameters = parameters != null;
            // 处理参数
            for (int i = 0; i < methodParameters.Length; i++)
            {
                if (notNullParameters && i < parameters.Length)
                {
                    invokeParameters[i] = parameters[i];
                }
                else if (methodParameters[i].HasDefaultValue)
                {
                    invokeParameters[i] = methodParameters[i].DefaultValue;
                }
                else if (methodParameters[i].ParameterType.IsValueType)
                {
                    invokeParameters[i] = null;
                }
                else invokeParameters[i] = null;
            }
            try
            {
                // obj is ignored by Invoke for static methods, so null can be passed for those.
                // A null result from a void or null-returning method casts to default for
                // reference types; a value-type ResultT with a null result throws.
                return (ResultT)method.Invoke(obj, invokeParameters);
            }
            catch (TargetInvocationException ex)
            {
                // 抛出内部异常，以便更直观地看到出错原因
                throw ex.InnerException ?? ex;
            }
        }
        
        /// <summary>
        /// A field takes precedence over a property of the same name. The method returns true as
        /// soon as a member is found, even if the matching callback is null.
        /// </summary>
        static bool ApplyToSoftInterface(this object target,string interfaceName,Action<FieldInfo> isField,Action<PropertyInfo> isProperty) 
        {
            var type = target.GetType();
            // AllVisibilityMembers covers public and non-public, instance and static members.
            var fieldInfo = type.GetField(interfaceName, AllVisibilityMembers);
            if (fieldInfo != null)
            {
                isField?.Invoke(fieldInfo);
                return true;
            }
            else
            {
                // GetProperty by name throws AmbiguousMatchException when more than one property
                // with that name is visible, for example one that hides a base property with new.
                var propertyInfo = type.GetProperty(interfaceName, AllVisibilityMembers);
                if (propertyInfo != null)
                {
                    isProperty?.Invoke(propertyInfo);
                    return true;
                }
                else return false;
            }            
        }
        public static bool GetSoftInterface(this object target,string interfaceName,out object value)
        {
            if (target == null)
            {
                value = null;
                return false;
            }
            object result = null;
            // The lambdas write into the captured local result, because an out parameter cannot be
            // assigned inside a lambda.
            bool success = ApplyToSoftInterface(target,
                interfaceName,
                f =>result = f.GetValue(target),
                p => result = p.GetValue(target));
            value = result;
            return success;
        }
        /// <summary>
        /// True only means the member was found. A property without a setter, or a value of the
        /// wrong type, makes SetValue throw an ArgumentException.
        /// </summary>
        public static bool SetSoftInterface(this object target,string interfaceName,object value) 
        {
            if (target == null) return false;
            var success = ApplyToSoftInterface(target,
                interfaceName,
                f => f.SetValue(target,value),
                p => p.SetValue(target,value));
            return success;
        }
        public static bool GetSoftInterface<T>(this object target, string interfaceName, out T value)
        {
            // The is-pattern does no conversion: a boxed int stored in a member read as long gives
            // false. A null member value also gives false, even though the member exists.
            if(GetSoftInterface(target,interfaceName,out object o))
                if (o is T t)
                {
                    value = t;
                    return true;
                }
            value = default;
            return false;
        }
        public static IEnumerable<T> GetSoftInterface<T>(this object target, IEnumerable<string> interfaceName) 
        {
            // Misses yield default(T), so the output stays aligned with the names. The names {"a",
            // "missing"} give {value of a, default}.
            foreach (var item in interfaceName)
            {
                if(target.GetSoftInterface<T>(item,out T result))
                    yield return result;
                else
                    yield return default;
            }
        }
        public static void SetSoftInterface<T>(this object target, IEnumerable<string> interfaceName, IEnumerable<object> objects)
        {
            // Zip stops at the shorter sequence, and each set's found/not-found result is ignored.
            foreach (var (name,obj) in interfaceName.Zip(objects,(name,value)=>(name,value)))               
                target.SetSoftInterface(name, obj);
        }
        public static IEnumerable<T> GetSoftInterface<T>(this IEnumerable<T> targets, string interfaceNames)
        {
            foreach (var target in targets)
            {
                // Each target is read as T, and targets lacking the member, or that are null, are
                // skipped, so the output can be shorter than the input.
                if (target.GetSoftInterface(interfaceNames, out T item))
                    yield return item;
                else
                    continue;

            }
        }
        public static void SetSoftInterface<T>(this IEnumerable<T> targets,object value, string interfaceNames)
        {
            foreach (var target in targets)
            {
                // The same value is written to every target, and a target without the member is
                // passed over silently.
                target.SetSoftInterface(interfaceNames, value);                
            }
        }
        public static K OverridingInstance<K>() 
        {
            // The cast to K throws InvalidCastException if the created object is not a K.
            return (K)OverridingInstance(typeof(K));
        }
        public static object OverridingInstance(string assembly)
        {
            return OverridingInstance(Type.GetType(assembly));
        }
        public static object OverridingInstance(Type type)
        {
            // Type.GetType returns null for an unresolved name, and this turns that into an
            // explicit error.
            if (type == null) throw new NullReferenceException("超驰实例类不存在");
            // Activator needs a public parameterless constructor, or a value type, and throws
            // MissingMethodException otherwise.
            var target = Activator.CreateInstance(type);
            // Activator returns null for a Nullable<T> type such as int?, and that case is
            // rejected here.
            if (target == null) throw new NullReferenceException("超驰实例项不存在");
            return target;
        }
        [CanBeNull]
        public static object CreateInstance<T>()
        {
            // The result is typed as object, not T, so callers cast it themselves.
            return CreateInstance(typeof(T));
        }
        [CanBeNull]
        public static object CreateInstance(Type type)
        {
            // Unity objects cannot be created usefully with a constructor: a ScriptableObject goes
            // through Unity's factory, and a Component must live on a GameObject.
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {                
                return ScriptableObject.CreateInstance(type);
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                // A Component subclass is created by attaching it to a new GameObject, and the
                // component is returned.
                return new GameObject("EmptyInstance", type).GetComponent(type);
            }
            else
            {
                // Any other type is created through Activator.
                return OverridingInstance(type);
            }
        }
        public static bool OverridingConvert<T>(object obj, out T result) 
        {
            if (obj == null)
            {
                result = default;
                return false;
            }
            try
            {
                // Convert.ChangeType needs IConvertible: "12" gives the int 12, and "abc" throws
                // FormatException, which is logged. A Nullable<T> target throws
                // InvalidCastException, which is also logged.
                result = (T)Convert.ChangeType(obj, typeof(T));
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("超驰转换失败：" + e.Message);
                result = default;
                return false;
            }           
        }
        public static bool GetEnumAttribute<T,K>(Enum target,out Attribute atb) where T:struct,IComparable,IFormattable where K:Attribute
        {
            var enumType= typeof(T);
            if (!enumType.IsEnum) throw new Exception("给定值并非枚举");
            // Values are compared after conversion to int, so an enum whose values do not fit an
            // int throws OverflowException. With two members of equal value, the first one
            // GetFields returns wins.
            foreach (var member in enumType.GetFields(BindingFlags.Static | BindingFlags.Public))
                if (Convert.ToInt32(target) == Convert.ToInt32(member.GetValue(null)))
                {
                    // True means a member with that value exists; atb is still null when that
                    // member lacks a K attribute.
                    atb = member.GetCustomAttribute<K>();
                    return true;
                }
            atb = null;
            return false;
        }
        //---------------------->>>委托反射
        public static T ConvertToDelegate<T>(this Type type, string methodName) where T : Delegate
        {
            // The first method with that name is taken, whatever its parameters. CreateDelegate
            // without a target suits static methods, and it throws ArgumentException when the
            // signature does not fit T.
            var method = type.GetAllVisibilityMethodsWithAnyFormal(methodName).FirstOrDefault();
            if (method == null) throw new MemberAccessException($"无法在{type.Name}中找到{methodName}");
            return (T)Delegate.CreateDelegate(typeof(T), method);
        }
        public static T ConvertToDelegate<T>(this Type type, object obj, string methodName) where T : Delegate
        {
            var method = type.GetAllVisibilityMethodsWithAnyFormal(methodName).FirstOrDefault();
            if (method == null) throw new MemberAccessException($"无法在{type.Name}中找到{methodName}");
            // The delegate is bound to obj, which serves as the instance for an instance method.
            return (T)Delegate.CreateDelegate(typeof(T), obj, method);
        }
        public static T ConvertToDelegate<T>(this Type type, object obj, string methodName, params Type[] formalType) where T : Delegate
        {
            foreach (var item in type.GetAllVisibilityMethodsWithAnyFormal(methodName))
            {
                // Picks the first overload whose parameter types, followed by its return type as
                // the last entry, match formalType exactly. For Func<int, string>, formalType
                // would be {typeof(int), typeof(string)}.
                if (item.MethodTypeCheck(formalType))
                    return (T)Delegate.CreateDelegate(typeof(T), obj, item);
            }
            throw new MemberAccessException($"无法访问给定的方法成员{methodName}，更无法提取为委托");
        }
        //---------------------->>>反射特性管理
        public static IEnumerable<string> GetFieldsRename<RenameType>(Type type, Func<RenameType, string> getRename) where RenameType : Attribute
        {
            foreach (var item in type.GetRuntimeFields())
            {
                var customAttribute = item.GetCustomAttribute<RenameType>();
                // getRename is called once for every field, with null for a field that lacks the
                // attribute, so it must accept null.
                yield return (getRename.Invoke(customAttribute));
            }
        }
        public static bool CanvertFieldRename<RenameType>(Type type, string name, out string rename, Func<RenameType, string> getRename) where RenameType : Attribute 
        {
            var field = type.GetRuntimeFields().FirstOrDefault(item => string.Equals(name, item.Name));
            if (field != null)
            {
                // The attribute may be null here as well; true only says that the field exists.
                rename = getRename.Invoke(field.GetCustomAttribute<RenameType>());
                return true;
            }
            else
            {
                rename = string.Empty;
                return false;
            }
        }
        public static bool CanvertFieldRename<RenameType>(Type type, string name, out string rename, bool selectRename, Func<RenameType, string> getRename) where RenameType : Attribute
        {
            var field = type.GetRuntimeFields().FirstOrDefault(item => string.Equals(name, item.Name) || object.Equals(name, item.GetCustomAttribute<RenameType>()));
            if (field != null)
            {
                // selectRename chooses between the attribute-derived name and the field's own
                // name.
                rename = selectRename ? getRename.Invoke(field.GetCustomAttribute<RenameType>()) : field.Name;
                return true;
            }
            else
            {
                rename = string.Empty;
                return false;
            }
        }
        public static bool RecanvertFieldFromRename<RenameType>(Type type, string rename, out string name, Func<RenameType, string> getRename) where RenameType : Attribute
        {
            // The reverse lookup calls getRename on every field until a match is found, including
            // fields without the attribute, which pass null.
            var field = type.GetRuntimeFields().FirstOrDefault(item => string.Equals(rename, getRename.Invoke(item.GetCustomAttribute<RenameType>())));
            if (field != null)
            {
                name = field.Name;
                return true;
            }
            else
            {
                name = string.Empty;
                return false;
            }
        }
        public static IEnumerable<KeyValuePair<string,object>> GetPropertiesAnonymousSnapshoot(object target)
        {
            if (target == null) yield break;
            var type = target.GetType();
            foreach (var item in type.GetRuntimeProperties())
            {
                // Indexers have no single value and are skipped; a getter that throws fails here.
                if (item.GetIndexParameters().Length > 0) continue;
                // Each value is read when the pair is enumerated, so a snapshot that is enumerated
                // twice reads the target twice.
                yield return new KeyValuePair<string, object>(item.Name, item.GetValue(target));
            }
        }
        public static IEnumerable<string> GetPropertiesName(Type type)
        {            
            foreach (var item in type.GetRuntimeProperties())
            {
                yield return item.Name;
            }
        }
        public static IEnumerable<KeyValuePair<string, object>> GetFieldsAnonymousSnapshoot(object target)
        {
            if (target == null) yield break; 
            var type = target.GetType();
            // Auto-property backing fields appear with their compiler-generated names, alongside
            // declared fields.
            foreach (var item in type.GetRuntimeFields())
            {
                yield return new KeyValuePair<string, object>(item.Name, item.GetValue(target));
            }
        }
        public static IEnumerable<string> GetFieldsName(Type type) 
        {
            foreach (var item in type.GetRuntimeFields())
            {
                yield return item.Name;
            }
        }
        public static IEnumerable<KeyValuePair<string, MethodInfo>> GetMethodsAnonymousSnapshoot(object target) 
        {            
            if (target == null) yield break;
            var type = target.GetType();
            // Overloads share a name, so the keys can repeat; accessors such as get_X appear too.
            foreach (var item in type.GetRuntimeMethods())
            {
                yield return new KeyValuePair<string, MethodInfo>(item.Name, item);
            }
        }
        public static IEnumerable<string> GetMethodsName(Type type)
        {
            foreach (var item in type.GetRuntimeMethods())
            {
                yield return item.Name;
            }
        }
        public static IEnumerable<KeyValuePair<string, EventInfo>> GetEventsAnonymousSnapshoot(object target) 
        {
            if (target== null) yield break;
            var type = target.GetType();
            foreach (var item in type.GetRuntimeEvents())
            {
                yield return new KeyValuePair<string, EventInfo>(item.Name, item);
            }
        }
        public static IEnumerable<string> GetEventsName(Type type)
        {
            foreach (var item in type.GetRuntimeEvents())
            {
                yield return item.Name;
            }
        }
        public static void SetPropertiesFromAnonymousSnapshoot(object target, IEnumerable<KeyValuePair<string, object>> anonymous, Object responsibility = null)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            var type = target.GetType();
            // The pairs are copied into a list once, so a lazy snapshot is enumerated only a
            // single time before matching starts.
            var ansList = anonymous.ToList();
            // Properties without a setter are left out.
            foreach (var item in type.GetRuntimeProperties().Where(a => a.CanWrite))
            {
                // A property is set only when the lookup finds a value whose runtime type is
                // assignable to it. Every other writable property logs its own warning, with
                // responsibility as the context object in the Unity console.
                if (MacroMath.GetValue(ansList, item.Name, out var value)
                    && item.PropertyType.IsAssignableFrom(value.GetType()))
                {
                    item.SetValue(target, value);
                }
                else Debug.LogWarning($"当前匿名对象正在填写的属性{item.Name}不存在，或类型无法转换", responsibility);
            }
        }
        public static void SetFieldsFromAnonymousSnapshoot(object target, IEnumerable<KeyValuePair<string, object>> anonymous, Object responsibility = null)
            {
            if (target == null) throw new ArgumentNullException (nameof(target));
            var type = target.GetType();
            var ansList = anonymous.ToList();
            // Every field is visited, including static fields and backing fields, and each one not
            // found in the snapshot logs a warning.
            foreach (var item in type.GetRuntimeFields())
            {
                if (MacroMath.GetValue(ansList, item.Name, out var value) && item.FieldType.IsAssignableFrom(value.GetType()))
                {
                    item.SetValue(target, value);
                }
                else Debug.LogWarning($"当前匿名对象正在填写的字段{item.Name}不存在，或类型无法转换", responsibility);
            }
        }
        //---------------------->>>反射超驰
        public static readonly BindingFlags AllVisibilityMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// These narrower flag sets serve the static-only and instance-only lookups below.
        /// </summary>
        public static readonly BindingFlags AllStaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public static readonly BindingFlags AllInstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static IEnumerable<MethodInfo> GetAllVisibilityMethodsWithAnyFormal(this Type type, string methodName)
        {
            return type.GetMethodsWithAnyFormal(methodName, AllVisibilityMembers);
        }
        private static IEnumerable<MethodInfo> GetMethodsWithAnyFormal(this Type type, string methodName, BindingFlags bindingFlags)
        {
            // This is an iterator, so GetMethods runs only when enumeration begins; methods are
            // yielded in the order GetMethods returns them.
            MethodInfo[] methods = type.GetMethods(bindingFlags);
            for (int i = 0; i < methods.Length; i++)
            {
                if (methods[i].Name == methodName)
                {
                    yield return methods[i];
                }
            }
        }
        private static MethodInfo GetFirstVisibilityMethod(this Type type,string methodName,params Type[] parameterTypes)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(methodName)) throw new ArgumentNullException(nameof(methodName));
            // The overload taking exactly the given types is preferred; with none given, that is
            // the parameterless one.
            var method = type.GetMethod(methodName,
                RuntimeFlags,
                null,
                parameterTypes,
                null);        
            if (method != null) return method;
            // Falls back to the first method with that name that has room for every argument,
            // else to the first with that name, in whatever order GetMethods returns them.
            var methodInfo = type.GetMethods(RuntimeFlags).Where(m => m.Name == methodName).OrderBy(m => m.GetParameters().Length < parameterTypes.Length).FirstOrDefault();
            // A miss is logged and reported as null, rather than thrown, so that the callers can
            // decide what to do.
            if (methodInfo == null)
            {
                Debug.LogError("在类型 " + type.FullName + " 中未找到方法: " + methodName);
                return null;
            }
            return methodInfo;
        }
        private static MethodInfo GetStaticMethod(this Type type, string methodName)
        {
            // GetMethod by name alone throws AmbiguousMatchException when the name is overloaded.
            var runtimeMethod = type.GetMethod(methodName, AllStaticMembers);
            CheckMethodInfoNotNull(runtimeMethod);
            return runtimeMethod;
        }
        private static MethodInfo GetInstanceMethod(this Type type, string methodName)
        {
            var runtimeMethod = type.GetMethod(methodName, AllInstanceMembers);
            CheckMethodInfoNotNull(runtimeMethod);
            return runtimeMethod;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CheckMethodInfoNotNull(object methodInfo)
        {
            // Any null MethodInfo becomes a NullReferenceException with a fixed message.
            if (methodInfo == null) throw new NullReferenceException($"超驰目标空");
        }
        //---------------------->>>版本2的反射
        //据提取对象成员变量
        public static string GetFieldStringAnyWay(this object target)
        {
            // A null target yields an empty snapshot, which is handed to MacroMath.Join unchanged.
            return MacroMath.Join(GetFieldsAnonymousSnapshoot(target), a => $"{a.Key}:{a.Value}", "{\n", "}", ",\n");            
        }
        public static object GetDefaultBNNTarget(object target,int defaultDepthDiffuse = 1)
        {
            // Only public instance fields are visited; const and static fields are left alone.
            foreach (var item in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Interface-typed fields are not classes, so they take the else branch, where
                // GetDefaultValue gives them null.
                if (item.FieldType.IsClass)
                {
                    Console.WriteLine($"> {item.Name}:是类");
                    object instance;
                    // defaultDepthDiffuse counts the remaining levels: with 2, the child fields
                    // are created and their own class fields one level down; with 1, only the
                    // direct children are created.
                    // An abstract class or one without a public parameterless constructor (a
                    // string, an array) is cleared to null like at depth 0.
                    if (defaultDepthDiffuse > 0 && !item.FieldType.IsAbstract && item.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        Console.WriteLine($"    深度{defaultDepthDiffuse}/{item.FieldType.Name}：创建示例填充");
                        instance = Activator.CreateInstance(item.FieldType);
                        if (defaultDepthDiffuse > 1)
                            GetDefaultBNNTarget(instance, defaultDepthDiffuse - 1);
                    }
                    else
                    {
                        Console.WriteLine($"    深度最大：默认填充");
                        instance = null;
                    }                    
                    // The existing value is overwritten in every case, so a field initialiser's
                    // value is lost.
                    item.SetValue(target, instance);
                }
                else
                {
                    Console.WriteLine($"> {item.Name}:是结构");
                    // Structs are reset to their zero value; a struct is never filled recursively.
                    var result = GetDefaultValue(item.FieldType);
                    item.SetValue(target, result);
                }
            }
            return target;
        }
        public static object GetDefaultValue(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // int? and the like map to null rather than to a boxed zero.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) return null;
            // Activator on a value type gives a boxed zero-initialised instance; every reference
            // type gives null.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        public static object GetDefaultExpressionValue(Type type)
        {
            if(type == null) throw new ArgumentNullException(nameof(type));
            LambdaExpression lambdaExpression = 
                        Expression.Lambda(
                        Expression.Default(type), 
                        Array.Empty<ParameterExpression>()
                        );
            // A new delegate is compiled on every call, so this costs far more than
            // GetDefaultValue for the same result.
            var compiled = lambdaExpression.Compile();
            return compiled.DynamicInvoke(Array.Empty<object>());
        }

        //====================<<<反射回分割线>>>====================

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsVoidType(this Type type)
        {
            // A null type also counts as void, which lets a null entry stand for "no return value"
            // in the signature checks.
            return (type == null || type == VoidType);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNotVoidType(this Type type)
        {
            return !type.IsVoidType();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsVoidReturn(this MethodInfo info)
        {
            return IsVoidType(info.ReturnType);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNotVoidReturn(this MethodInfo info)
        {
            return !IsVoidType(info.ReturnType);
        }
        static Type VoidType = typeof(void);

        /// <summary>
        /// 提取类型依照特性提取返回值
        /// </summary>
        public static bool CheckTypeIs(this Type type,TypeCast cast,Runtime.Type.Enum.BooleanOperators castBooleanOperators = Runtime.Type.Enum.BooleanOperators.AND)
        {
            // Each value taken from cast is tested by CheckTypeIsOneFlag, and the resulting
            // booleans are combined by castBooleanOperators, which is AND unless given.
            return MacroMath.BoolArrayComputer(castBooleanOperators,MacroEnum<TypeCast>.DeconstructionEnum(cast).Select(flag=>type.CheckTypeIsOneFlag(flag)).ToArray());
        }
        /// <summary>
        /// 提取类型依照特性提取返回值
        /// </summary>
        static bool CheckTypeIsOneFlag(this Type type, TypeCast cast)
        {
            // Each case returns the System.Type property of the same name.
            switch (cast)
            {
                case TypeCast.IsNested: return type.IsNested;
                case TypeCast.IsVisible: return type.IsVisible;
                case TypeCast.IsNotPublic: return type.IsNotPublic;
                case TypeCast.IsPublic: return type.IsPublic;
                case TypeCast.IsNestedPublic: return type.IsNestedPublic;
                case TypeCast.IsNestedPrivate: return type.IsNestedPrivate;
                case TypeCast.IsNestedFamily: return type.IsNestedFamily;
                case TypeCast.IsNestedAssembly: return type.IsNestedAssembly;
                case TypeCast.IsNestedFamANDAssem: return type.IsNestedFamANDAssem;
                case TypeCast.IsNestedFamORAssem: return type.IsNestedFamORAssem;
                case TypeCast.IsAutoLayout: return type.IsAutoLayout;
                case TypeCast.IsLayoutSequential: return type.IsLayoutSequential;
                case TypeCast.IsExplicitLayout: return type.IsExplicitLayout;
                case TypeCast.IsClass: return type.IsClass;
                case TypeCast.IsInterface: return type.IsInterface;
                case TypeCast.IsValueType: return type.IsValueType;
                case TypeCast.IsAbstract: return type.IsAbstract;
                case TypeCast.IsSealed: return type.IsSealed;
                case TypeCast.IsEnum: return type.IsEnum;
                case TypeCast.IsSpecialName: return type.IsSpecialName;
                case TypeCast.IsImport: return type.IsImport;
                case TypeCast.IsSerializable: return type.IsSerializable;
                case TypeCast.IsAnsiClass: return type.IsAnsiClass;
                case TypeCast.IsUnicodeClass: return type.IsUnicodeClass;
                case TypeCast.IsAutoClass: return type.IsAutoClass;
                case TypeCast.IsArray: return type.IsArray;
                case TypeCast.IsByRef: return type.IsByRef;
                case TypeCast.IsGenericType: return type.IsGenericType;
                case TypeCast.IsGenericTypeDefinition: return type.IsGenericTypeDefinition;
                case TypeCast.IsConstructedGenericType: return type.IsConstructedGenericType;
                case TypeCast.IsGenericParameter: return type.IsGenericParameter;
                case TypeCast.IsPointer: return type.IsPointer;
                case TypeCast.IsPrimitive: return type.IsPrimitive;
                case TypeCast.IsCOMObject: return type.IsCOMObject;
                case TypeCast.HasElementType: return type.HasElementType;
                case TypeCast.IsContextful: return type.IsContextful;
                case TypeCast.IsMarshalByRef: return type.IsMarshalByRef;
                case TypeCast.IsSecurityCritical: return type.IsSecurityCritical;
                case TypeCast.IsSecuritySafeCritical: return type.IsSecuritySafeCritical;
                case TypeCast.IsSecurityTransparent: return type.IsSecurityTransparent;
                // Any value not listed here, such as an unnamed combination, throws.
                default: throw new NullReferenceException($"没有指定反射检查条件");
            }
        }
        /// <summary>
        /// Builds a fresh T and copies, by matching name, each public instance field or property
        /// from the source, even when the source and T are unrelated types. A source without a
        /// member of that name gives null, which overwrites the new object's constructor value with
        /// null or zero.
        /// </summary>
        public static T ConvertUsingReflection<T>(object source)
        {
            // 检查源对象是否为null
            if (source == null) return default(T);
            // 获取源对象的类型
            var sourceType = source.GetType();

            // 获取目标对象的类型
            var targetType = typeof(T);
            // 判断目标类型是否为 Nullable 类型 转换其真实类型
            if (targetType.IsGenericType &&
                targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // For T = int?, an int is created; the boxed int then casts back to int? on
                // return.
                targetType = targetType.GetGenericArguments()[0];
            }
            // 创建目标对象的实例
            var targetObject =  Activator.CreateInstance(targetType);

            // 获取目标对象的所有成员
            var targetMembers = targetType.GetMembers(
                BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.Instance
                ).Where(m => m.MemberType == MemberTypes.Field
                || m.MemberType == MemberTypes.Property);

            // 遍历每个成员
            foreach (var targetMember in targetMembers)
            {
                // 如果当前成员无法在目标类型中被访问，即类型不匹配继续下一次
                var publicTargetMember = targetType.GetMember(targetMember.Name, BindingFlags.Public | BindingFlags.Instance).FirstOrDefault();
                // Names found only among non-public members are skipped, so in effect only public
                // members are copied.
                if(publicTargetMember == null) continue;
                // 获取当前成员在源对象的值
                var sourceMembers = sourceType.GetMember(targetMember.Name);
                object sourceValue = null;
                // GetMember without flags finds only public source members. When several share the
                // name, the first one is used.
                if (sourceMembers != null && sourceMembers.Length >0)
                {
                    if (sourceMembers[0] is FieldInfo fieldInfo)
                    {
                        sourceValue = fieldInfo.GetValue(source);
                    }
                    else if (sourceMembers[0] is PropertyInfo propertyInfo)
                    {
                        sourceValue = propertyInfo.GetValue(source);
                    }
                }

                // 获取当前成员在目标对象的类型
                var targetMemberType = publicTargetMember is FieldInfo matchField ? matchField.FieldType : ((PropertyInfo)publicTargetMember).PropertyType;

                // 使用类型转换器将源对象的值转换为目标成员的类型
                var convertedValue = ConvertUsingReflection(targetMemberType, sourceValue);

                // 将转换后的值赋值给目标对象的成员
                if (publicTargetMember is FieldInfo targetField)
                {
                    // For a value-type T, SetValue changes the boxed copy, which is the instance
                    // that is returned, so the writes are kept.
                    targetField.SetValue(targetObject, convertedValue);
                }
                else if (publicTargetMember is PropertyInfo targetProperty)
                {
                    // Read-only properties are left as the constructor set them.
                    if (targetProperty.CanWrite)
                    {
                        targetProperty.SetValue(targetObject, convertedValue);
                    }
                }
            }

            // 返回目标对象
            return (T)targetObject;
        }
        /// <summary>
        /// 反射类型转换
        /// </summary>
        static object ConvertUsingReflection(Type targetMemberType, object sourceValue)
        {
            // 如果源对象的值为null，则返回null
            if (sourceValue == null)
            {
                // Null passes straight through, and SetValue then writes null or, for value-type
                // members, zero.
                return null;
            }
            // 如果目标成员的类型与源对象的值的类型相同，则无需进行类型转换
            if (targetMemberType.IsAssignableFrom(sourceValue.GetType()))
            {
                // An assignable value is copied by reference, so for reference types the source
                // and the target share the same object.
                return sourceValue;
            }

            throw new Exception("还未实现后续匹配逻辑");
        }
        public static IEnumerable<Type> GetAllAssignableTypeInExecuteAssembly<T>()
        {
            // T itself is included when it is concrete.
            return GetAllAssignableTypeInExecuteAssembly(typeof(T));
        }
        public static IEnumerable<Type> GetAllAssignableTypeInExecuteAssembly(Type type)
        {
            // GetExecutingAssembly is this library's assembly, not the caller's. The !IsAbstract
            // filter excludes abstract classes and interfaces.
            return GetAllAssignableTypeInAssembly(Assembly.GetExecutingAssembly(),type, t=>!t.IsAbstract);
        }
        public static IEnumerable<Type> GetAllAssignableTypeInAssembly(Assembly assembly,Type type,Func<Type,bool> extraCondition)
        {            
            // GetTypes runs eagerly and throws ReflectionTypeLoadException if any type fails to
            // load; the filtering itself is deferred.
            return assembly.GetTypes().Where(t => type.IsAssignableFrom(t) && extraCondition(t));
        }
        /// <summary>
        /// A string-to-string lookup table read by TryGetAssembly.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> AssemblyOrder = new System.Collections.Generic.Dictionary<string, string> { 
            {"Recognize","DranoBex.Runtime.MachineID.Restrictedly.Recognition"},
            {"b/FnbGREwXHTmzRB9V3jp03xD5ZAJK/p9e7SMpkwxC8=","hwQ/vjsmxk7b8fNXtWM9n4WTcmJT1tx8s2edOGXXdT6QQFQQWyNv3UIB1ZYhfdKBXbeiER8Yqh1eJue25+iHlg=="},
            {"AFNy43mnnLIxzctNUJeFJExG5KcbJRghCJjRhuBXq5s=","9kQwyOqfcwJQ9GYHZq70UQ/07BFY3fHMacWhSgRcy3sV9Sc1MHDCZfGPC6OZ2A6okw3aeUtjDf7qQIHXF2l/Hg=="},
            {"kM/AsaOgufTjqNKUQdxISqac+PCbNZrGR/W8UBxy1b0=","P0ZZ2cigJgoDSHa6rOzBxOUJYlci1hdqiqEqCi5Vrst8LyAgOHzsKqu6T0X8K4FAtvDvBSqllYKXOKpJMENilQ=="}
        };

    }
}
