/*
 * Holds a private string list that starts empty.
 */
using System.Collections.Generic;

namespace DranoBex.Runtime.MacroLibrary
{
    public static class TalosLetteList
    {
        private static readonly List<string> TalosLettes = new List<string>();
    }
}
