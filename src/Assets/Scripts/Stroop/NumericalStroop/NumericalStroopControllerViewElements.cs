/*
 * Scene component that exposes the engine to the controller.
 */
using UnityEngine;

namespace NumericalStroop
{
    public class NumericalStroopControllerViewElements : MonoBehaviour
    {
        public NumericalStroopEngine tempTaskEngine;
    }
}
