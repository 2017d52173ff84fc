/*
 * Keeps a camera at the cameraPosition anchor and aimed at the cameraLookAt anchor. It does this
 * every frame while isFollowing is true, or once through ApplyTransformImmediate, which ignores
 * isFollowing. A null targetCamera makes both do nothing.
 */
using UnityEngine;

namespace ZENTANOR{

    public class ProtoCamera : MonoBehaviour {

        public Camera targetCamera;

        public Transform cameraPosition;
        public Transform cameraLookAt;        
        public bool isFollowing = true;

        void Update () {       
            if(isFollowing == false) return;

            if(targetCamera == null) return;            
            targetCamera.transform.position = cameraPosition.position;
            targetCamera.transform.LookAt(cameraLookAt.position);
        }
        public virtual void ApplyTransformImmediate(){
            if(targetCamera == null) return;            
            targetCamera.transform.position = cameraPosition.position;
            targetCamera.transform.LookAt(cameraLookAt.position);
        }
    }
}
