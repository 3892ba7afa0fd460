/*
 * Declares a static console holding named middleman objects, each carrying an action that takes a
 * string and runs a command.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
	/// <summary>
	/// 需要注册并完成函数定义
	/// </summary>
	public static class MacroCommandConsole
	{
		static Dictionary<string, IntegrationMiddleman> commandDictionary;
		public static IntegrationMiddleman GetCommandIM(string command)
		{


			return null;
		}
		public class IntegrationMiddleman
		{
			public Action<string> executeCommand;
		}
	}
}
