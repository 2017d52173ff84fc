/*
 * Three modes in the D2 namespace; MAX, valued 3, follows them.
 */
namespace D2
{
    public enum Mode
    {
        Letters,
        MonkeysOnly,
        DogsAndMonkeys,
        MAX
    }
}
