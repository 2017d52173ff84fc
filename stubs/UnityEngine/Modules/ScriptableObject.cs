// Stand-in for UnityEngine.ScriptableObject (Unity engine): base of data assets defined by the app.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
        }
    }
}
