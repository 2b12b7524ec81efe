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
            
            Vector3 v = lookCamera.transform.position;
            v.x = transform.position.x;
            transform.LookAt(v);
        }
    }
}
