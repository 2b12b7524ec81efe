/*
 * Each LateUpdate turns toward lookCamera using the object's own x, so it tilts only within the
 * y-z plane.
 */
using UnityEngine;

public class UiLookAt : MonoBehaviour
{
    public Camera lookCamera;
 
    void Start()
    {
 
    }
    void LateUpdate()
    {
        if (lookCamera)
        {
            
            Vector3 lookPos = lookCamera.transform.position;
            lookPos.x = transform.position.x;
            transform.LookAt(lookPos);
        }
    }
}
