/*
 * Moves an object straight toward a point or a followed object, optionally rotating it to face the
 * direction of travel. Speed changes by addSpeed every frame, clamped between 0 and maxSpeed. On
 * arrival within succseeRadius, the tuning fields return to their defaults and the Lua callback
 * runs.
 */
using DG.Tweening;
using UnityEngine;
/// <summary>
/// 追踪脚本
/// 脚本功能:直线朝向某个方向运动
/// </summary>
using XLua;

/// <summary>
/// 由lua调用
/// </summary>
public class TrackControl : MonoBehaviour
{
    public bool isActive = false;
    /// <summary>
    /// 是否朝向运动方向
    /// </summary>
    public bool lookAtDirection = false;
    /// <summary>
    /// 最大速度
    /// </summary>
    public float maxSpeed = 100;
    /// <summary>
    /// 速度变化量
    /// </summary>
    public float addSpeed = -1;
    public float speed = 0;

    /// <summary>
    ///成功时的距离
    /// </summary>
    public float succseeRadius = 100;
    /// <summary>
    /// 启始位置与目标位置连线与x轴的夹角
    /// </summary>
    public float startAngle = 0;
    /// <summary>
    /// 目标位置
    /// </summary>
    public Vector3 targetPoint;
    /// <summary>
    /// 目标物体
    /// </summary>
    public GameObject target;
    
    public LuaFunction collisionLuaBack;//碰撞触发的回调

    void Start()
    {
        // An addSpeed of -1 means start at full speed, and any other value starts from rest, e.g.
        // addSpeed 2 with maxSpeed 100 reaches full speed after 50 frames, since the step is not
        // scaled by frame time.
        speed = addSpeed == -1 ? maxSpeed : 0;
        // A preset non-zero angle is used only for the initial facing; Update recomputes the angle
        // toward the target every frame.
        if (startAngle == 0 )
        {
            if(target)
            {
                targetPoint = target.transform.position;
            }
            startAngle = GTools.getAngle(transform.position, targetPoint);
        }
        if (lookAtDirection)
        {
            transform.rotation = Quaternion.Euler(0, 0, startAngle);
        }
    }

    void Update()
    {
        if (isActive)
        {
            if (target)
            {
                targetPoint = target.transform.position;
            }
            speed = Mathf.Clamp(speed + addSpeed, 0, maxSpeed);

            float angle = GTools.getAngle(transform.position, targetPoint);
            var dir = Quaternion.Euler(0, 0, angle) * Vector3.right;

            if (lookAtDirection)
            {
                transform.rotation = Quaternion.Euler(0, 0, angle);
            }
            var movement = dir * speed*Time.deltaTime;
            transform.position = transform.position + movement;
            // Comparing squared distances avoids a square root; the fields reset before the
            // callback, so a reused object starts from the defaults.
            if ((transform.position - targetPoint).sqrMagnitude < succseeRadius * succseeRadius)//目标位置
            {
                isActive = false;
                speed = 0;
                maxSpeed = 100;
                addSpeed = -1;
                startAngle = 0;
                succseeRadius = 100;
                collisionLuaBack.Call();
            }
        }
    }
}
