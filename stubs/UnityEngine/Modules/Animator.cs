// Stand-in for UnityEngine.Animator (Unity engine): keeps the parameters the scripts set. Controllers are not authored here, so
// every state takes one second: normalizedTime counts seconds since the last Play or the last parameter change (a transition).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private double stateStart;

        // A stable id for a parameter or state name (CRC-32 of its UTF-8 bytes).
        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name ?? "");
            return unchecked((int)Crc32.Compute(bytes, 0, bytes.Length));
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            bools.TryGetValue(id, out bool old);
            bools[id] = value;
            if (old != value)
            {
                stateStart = Time.timeAsDouble;
            }
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(StringToHash(name), out bool value) && value;
        }

        public void Play(string stateName)
        {
            stateStart = Time.timeAsDouble;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo((float)(Time.timeAsDouble - stateStart));
        }
    }
}
