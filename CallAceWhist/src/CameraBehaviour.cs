using UnityEngine;

public class CameraBehaviour : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Factor 5 * deltaTime eases the camera between menu and game views.
        Transform target = GameController.i.CameraTarget;
        transform.position = Vector3.Lerp(transform.position, target.position, 5.0f * Time.deltaTime);
        transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, 5.0f * Time.deltaTime);
    }
}
