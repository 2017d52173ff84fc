/*
 * Moves a ProtoCamera to the field of view, position and look-at point held by two marker objects,
 * by tween or at once. The position and look-at anchors are what get moved; ProtoCamera then
 * places the real camera from them.
 */
using DG.Tweening;

namespace ZENTANOR{
    public class PTProtoCamera : ProtoTweenElement {

        public ProtoCamera protoCamera;

        public PTProtoCameraCamera camera;
        public PTProtoCameraLookAt lookAt;


        protected override void StartTween (ITransitionParams transitionParams, System.Action<ProtoElement> done = null)
		{
            ProtoCamera pc = protoCamera;
            // A camera registered with ProtoCameraFinder takes precedence over the protoCamera
            // field.
            if(ProtoCameraFinder.instance != null && ProtoCameraFinder.instance.protoCamera != null){
                pc = ProtoCameraFinder.instance.protoCamera;
            }  


			if(transitionParams.duration > 0){
				DG.Tweening.Ease dgEase = DGEase(transitionParams.ease);

				TrackTweenCount(3);
				pc.targetCamera.DOFieldOfView(camera.fov, transitionParams.duration).SetEase(dgEase).OnComplete(
					()=>{
						AllTweensDone(done);
					}
				);

				pc.cameraPosition.DOMove(camera.transform.position, transitionParams.duration).SetEase(dgEase).OnComplete(
					()=>{
						AllTweensDone(done);
					}
				);

				pc.cameraLookAt.DOMove(lookAt.transform.position, transitionParams.duration).SetEase(dgEase).OnComplete(
					()=>{
						AllTweensDone(done);
					}
				); 

				
			}else{
                // Only the snap branch limits the field of view to between 3 and 80; for example,
                // fov 95 becomes 80 and 1 becomes 3.
                var fixedfov = camera.fov < 3 ? 3 : camera.fov;
                var finalFov = fixedfov > 80 ? 80 : fixedfov;

				pc.targetCamera.fieldOfView = finalFov;
                pc.cameraPosition.position = camera.transform.position;
                pc.cameraLookAt.position = lookAt.transform.position;
                // Places the camera now instead of waiting for ProtoCamera.Update.
                pc.ApplyTransformImmediate();

				ApplyDone(done);                
			}
        }

    }
}
