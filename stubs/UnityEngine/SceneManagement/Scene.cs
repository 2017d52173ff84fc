// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): a handle on a loaded or loading scene; valid from the
// LoadSceneAsync call until the scene is unloaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        private readonly int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        internal int Handle => handle;

        public GameObject[] GetRootGameObjects()
        {
            SceneManager.SceneData data = SceneManager.Find(handle);
            if (data == null)
            {
                throw new ArgumentException("The scene is invalid.");
            }
            List<GameObject> roots = data.Roots.FindAll(go => !go.destroyed && go.parentObject == null);
            return roots.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.handle == rhs.handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.handle != rhs.handle;
        }

        public bool Equals(Scene other)
        {
            return handle == other.handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene scene && Equals(scene);
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }
}
