// Stand-in for UnityEngine.Material (Unity engine): named shader properties (floats and colours) that stimulus scripts set and read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Replaced (never changed in place) on each write, so a shallow copy made by Instantiate keeps its own values.
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();

        // Blank material, for placeholder assets and the UI default.
        internal Material()
        {
        }

        public void SetFloat(string name, float value)
        {
            floats = new Dictionary<string, float>(floats) { [name] = value };
        }

        // 0 for a property never set, as for a shader property left at its default.
        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void SetColor(string name, Color value)
        {
            colors = new Dictionary<string, Color>(colors) { [name] = value };
        }

        public Color GetColor(string name)
        {
            return colors.TryGetValue(name, out Color value) ? value : Color.clear;
        }
    }
}
