using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace DranoBex.Runtime.MacroLibrary
{
	using Type = System.Type;
	/// <summary>
	/// Inspects compiled IL to see whether a method calls a method of the same name on the nearest
	/// base type that declares it.
	/// </summary>
	public class MacroCecil
	{
		public static AssemblyDefinition GetAssemblyDefinition(Type type) => AssemblyDefinition.ReadAssembly(type.Assembly.Location);
		public static bool CallsBaseMethod(Type type, string methodName)
		{
			// Reads the assembly from disk, so the type must come from an assembly with a file
			// location.
			return CallsBaseMethod(type.Assembly.Location, type.FullName, methodName, methodName);
		}
		public static bool CallsBaseMethod(string assemblyPath, string typeName, string methodName, string baseMethodName)
		{
			AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(assemblyPath);
			ModuleDefinition module = assembly.MainModule;

			// Only top-level types are searched, so nested types always give false.
			TypeDefinition type = module.Types.FirstOrDefault(t => t.FullName == typeName);
			if (type == null) return false;

			MethodDefinition method = type.Methods.FirstOrDefault(m => m.Name == methodName);
			if (method == null) return false;

			// The base chain is followed up to the first type that declares the method.
			TypeDefinition baseType = type.BaseType.Resolve();
			MethodDefinition baseMethod = baseType.Methods.FirstOrDefault(m => m.Name == baseMethodName);
			while (baseMethod == null && baseType.BaseType != null)
			{
				baseType = baseType.BaseType.Resolve();
				baseMethod = baseType.Methods.FirstOrDefault(m => m.Name == baseMethodName);
			}
			if (baseMethod == null) return false;

			foreach (Instruction instruction in method.Body.Instructions)
			{
				// Methods are matched by name only, so overloads are not told apart.
				if (instruction.OpCode == OpCodes.Call || instruction.OpCode == OpCodes.Callvirt)
				{
					MethodReference calleeMethod = instruction.Operand as MethodReference;
					if (calleeMethod != null && calleeMethod.Name == baseMethodName &&
						calleeMethod.DeclaringType.FullName == baseType.FullName)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
