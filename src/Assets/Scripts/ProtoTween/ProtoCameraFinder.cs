/*
 * Scene singleton: the first instance to wake becomes instance, and any later one destroys its
 * whole GameObject.
 */
using UnityEngine;

namespace ZENTANOR{

    public class ProtoCameraFinder : MonoBehaviour {
        public static ProtoCameraFinder instance;

        public ProtoCamera protoCamera;


        private void Awake() {
            if(instance == null){
                instance = this;
            }else{
                if(instance != this) Destroy(gameObject);
            }
        }
    }
}
