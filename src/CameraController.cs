/*
 * Moves a free camera rig each frame: the Horizontal and Vertical axes drive a CharacterController
 * relative to the rig's facing, dragging with the right mouse button turns it, and the scroll
 * wheel changes both the field of view and the orthographic size of the assigned camera.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField] private CharacterController _controller;
    [SerializeField] private Camera _mainCam;
    [SerializeField] private float _rotationSpeed = 0.15f;
    [SerializeField] private float _movementSpeed = 10.0f;

    void Update()
    {
        // Raw axes are unsmoothed, and deltaTime is applied before the move turns into world
        // space. For example, axis 1 at deltaTime 0.02 and speed 10 moves 0.2 units per frame.
        Vector3 movement = new Vector3(Input.GetAxisRaw("Horizontal") * Time.deltaTime, 0, Input.GetAxisRaw("Vertical") * Time.deltaTime);
        movement = transform.TransformDirection(movement);
        _controller.Move(movement * _movementSpeed);

        // Rotate with mouse
        if (Input.GetMouseButton(1))
        {
            // Mouse Y changes pitch and Mouse X changes yaw. With the default speed, each axis
            // unit turns 1.5 degrees.
            gameObject.transform.eulerAngles += new Vector3(Input.GetAxis("Mouse Y") * _rotationSpeed * 10.0f, Input.GetAxis("Mouse X") * _rotationSpeed * 10.0f, 0.0f);
        }

        // Zoom with mouse wheel
        if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            // The limit is checked before each step, so field of view can end at 102 and
            // orthographic size at 21.
            if (_mainCam.fieldOfView <= 100)
            {
                _mainCam.fieldOfView += 2;
            }
            if (_mainCam.orthographicSize <= 20)
            {
                _mainCam.orthographicSize += 1;
            }
        }

        if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            if (_mainCam.fieldOfView > 2)
            {
                _mainCam.fieldOfView -= 2;
            }
            if (_mainCam.orthographicSize >= 1)
            {
                _mainCam.orthographicSize -= 1;
            }
        }
    }
}
