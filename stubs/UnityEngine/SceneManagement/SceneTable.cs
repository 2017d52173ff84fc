// Part of the UnityEngine stand-in (not a Unity type): the host's table of scenes. Scenes are not written, so loading a scene
// creates its root GameObject (named after the scene) holding the panel component registered here; 'setup' runs on the new
// panel before its Awake, standing in for the values the scene file would have set.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneTable
    {
        internal sealed class Entry
        {
            internal Type PanelType;
            internal Action<Component> Setup;
        }

        private static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        public static void Register(string sceneName, Type panelType, Action<Component> setup = null)
        {
            entries[sceneName] = new Entry { PanelType = panelType, Setup = setup };
        }

        internal static Entry Find(string sceneName)
        {
            return entries.TryGetValue(sceneName, out Entry entry) ? entry : null;
        }
    }
}
