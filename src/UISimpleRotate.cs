/*
 * Spins the object around z at RotateSpeed degrees per second, resetting rotation on enable and
 * disable.
 */
using UnityEngine;
public class UISimpleRotate : MonoBehaviour
{
    //旋转速度
    [Header("旋转速度，正数为顺时针旋转，负数为逆时针旋转")]
    public float RotateSpeed = 200f;

    private void OnEnable()
    {
        transform.localRotation = Quaternion.identity;
    }

    void Update()
    {
        var ro = transform.localRotation.eulerAngles;
        // Subtracting makes positive speeds clockwise; 200 at 60 fps turns about 3.3 degrees per
        // frame.
        ro.z -= Time.deltaTime * RotateSpeed;
        transform.localRotation = Quaternion.Euler(ro);
    }

    private void OnDisable()
    {
        transform.localRotation = Quaternion.identity;
    }
}
