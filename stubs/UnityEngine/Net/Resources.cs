// Stand-in for the Unity engine (no Unity here): Resources — an in-memory registry of assets by path, filled through Resources.Add.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        // path is relative to a Resources folder, without extension, e.g. "Sprite/Icon"; an unnamed asset takes its file name.
        public static void Add(string path, Object asset)
        {
            path = path.Replace('\\', '/').Trim('/');
            if (string.IsNullOrEmpty(asset.name)) asset.name = path.Substring(path.LastIndexOf('/') + 1);
            lock (assets) assets.Add((path, asset));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            lock (assets)
                return assets.Where(a => path.Length == 0 || a.path == path || a.path.StartsWith(path + "/", StringComparison.Ordinal))
                    .Select(a => a.asset).OfType<T>().Where(a => a).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<Object> registered;
            lock (assets) registered = assets.Select(a => a.asset).ToList();
            return Object.AllLive.Concat(registered).OfType<T>().Where(a => a).Distinct().ToArray();
        }
    }
}
