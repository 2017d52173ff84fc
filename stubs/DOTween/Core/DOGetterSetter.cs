// Stand-in for DG.Tweening.Core.DOGetter<T> and DOSetter<T> (DOTween): read and write the tweened value.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
