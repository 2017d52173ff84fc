// Stand-in for UnityEngine.Events.UnityAction and UnityAction<T0> (Unity engine): the listener delegates of UnityEvents.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
