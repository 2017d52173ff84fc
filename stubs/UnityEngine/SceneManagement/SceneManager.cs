// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): loads scenes by name from the host's SceneTable,
// completing on the next frame, and unloads them (destroying their roots).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            internal int Handle;
            internal string Name;
            internal readonly List<GameObject> Roots = new List<GameObject>();
        }

        private static readonly List<SceneData> scenes = new List<SceneData>();
        private static int lastHandle;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Single mode destroys the loaded scenes at call time here. Unity keeps the old scene
            // until the new one has finished loading.
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData loaded in scenes.ToArray())
                {
                    Unload(loaded);
                }
            }
            SceneData data = new SceneData { Handle = ++lastHandle, Name = sceneName };
            scenes.Add(data);
            AsyncOperation operation = new AsyncOperation();
            Engine.ScheduleNextFrame(() =>
            {
                if (scenes.Contains(data))
                {
                    Build(data);
                    if (mode == LoadSceneMode.Single)
                    {
                        Time.MarkLevelLoaded();
                    }
                }
                operation.Complete();
            });
            return operation;
        }

        public static Scene GetSceneByName(string name)
        {
            for (int i = scenes.Count - 1; i >= 0; i--)
            {
                if (scenes[i].Name == name)
                {
                    return new Scene(scenes[i].Handle);
                }
            }
            return default;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = Find(scene.Handle);
            if (data == null)
            {
                throw new ArgumentException("Scene to unload is invalid");
            }
            Unload(data);
            AsyncOperation operation = new AsyncOperation();
            Engine.ScheduleNextFrame(operation.Complete);
            return operation;
        }

        internal static SceneData Find(int handle)
        {
            return handle == 0 ? null : scenes.Find(s => s.Handle == handle);
        }

        internal static void Reset()
        {
            scenes.Clear();
        }

        // The scene's root object holds the registered panel; it is activated (Awake, OnEnable) after the table's setup.
        private static void Build(SceneData data)
        {
            GameObject root = new GameObject(data.Name, false);
            root.isPlaceholder = true;
            data.Roots.Add(root);
            SceneTable.Entry entry = SceneTable.Find(data.Name);
            if (entry == null)
            {
                // Here an unknown name is only reported a frame later, and the scene still gets a
                // root with no panel. Unity reports it at the call, and LoadSceneAsync returns
                // null.
                Debug.LogError("Scene '" + data.Name + "' is not in the scene table");
            }
            else
            {
                Component panel = root.AddComponent(entry.PanelType);
                if (entry.Setup != null && panel != null)
                {
                    try
                    {
                        entry.Setup(panel);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            Engine.KeepRestingLooks(root);
            root.SetActive(true);
        }

        private static void Unload(SceneData data)
        {
            foreach (GameObject root in data.Roots)
            {
                Object.Destroy(root);
            }
            scenes.Remove(data);
        }
    }
}
