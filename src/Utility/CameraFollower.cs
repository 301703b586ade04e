/*
 * Each frame, copies the camera's position onto this object, falling back to the main camera when
 * none is assigned.
 */
using UnityEngine;

public  class CameraFollower : MonoBehaviour
{
    public Camera _camera;

    private void Start()
    {
        if (_camera == null)    
            _camera = Camera.main;
    }

    private void Update()
    {
        transform.position = _camera.transform.position;
    }


}
