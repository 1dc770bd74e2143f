using UnityEngine;

public class RotateCamera : MonoBehaviour
{
    private float MouseRotateSpeed = 80f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Mouse axes are already per-frame deltas, so the turn needs no deltaTime to be frame-rate
        // independent: one axis unit turns 80 degrees.
        float mouseXRotation = Input.GetAxis("Mouse X") * MouseRotateSpeed;
        float mouseYRotation = Input.GetAxis("Mouse Y") * MouseRotateSpeed;

        transform.Rotate(-mouseYRotation, mouseXRotation, 0f);

        // Takes the main camera's pitch and yaw with roll set to 0, so roll from combined pitch
        // and yaw turns never builds up.
        Vector3 rotation = Camera.main.transform.eulerAngles;
        transform.eulerAngles = new Vector3(rotation.x, rotation.y, 0f);
    }
}
