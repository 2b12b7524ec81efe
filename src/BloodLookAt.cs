using UnityEngine;

public class BloodLookAt : MonoBehaviour {
	/// <summary>
	/// 注意法向量需要取反
	/// </summary>
	public Camera lookCamera;//查看的相机

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void LateUpdate () {   
        if(lookCamera)
        {   
	        Vector3 lookAwayPos = lookCamera.transform.position;
	        // Matching x keeps the direction in the object's YZ plane, so the object only tilts
	        // about X.
	        lookAwayPos.x = transform.position.x;//取消了所有X轴上的偏转
	        Vector3 normalDir = lookAwayPos - transform.position;//计算从物体指向相机的向量
            
            Quaternion normalRot = Quaternion.identity;
            // Vector3.back is turned onto the camera direction, so the object's -Z side faces the
            // camera.
            normalRot.SetFromToRotation(Vector3.back , normalDir);
             this.transform.rotation = normalRot;
        }
	}
}
