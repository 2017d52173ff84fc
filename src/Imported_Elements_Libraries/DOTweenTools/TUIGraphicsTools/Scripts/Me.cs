using UnityEngine;
using TMPro;

public class CameraThing : MonoBehaviour
{
    private Camera _camera;
    public float horizontalFoV = 90;

    // Start is called before the first frame update
    void Start()
    {
        // Needs a Camera on this GameObject, or Update throws every frame.
        _camera = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        // Converts horizontal to vertical FoV for the current aspect, so 90° at 16:9 gives about
        // 58.7°.
        _camera.fieldOfView = 2 * Mathf.Atan(Mathf.Tan(0.5f * horizontalFoV * Mathf.Deg2Rad) * Screen.height / Screen.width) * Mathf.Rad2Deg;
    }
    
}
