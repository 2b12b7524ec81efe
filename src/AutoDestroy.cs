using UnityEngine;

/// <summary>
/// 当指定的时间到了，自动删除该游戏物体
/// </summary>
public class AutoDestroy : MonoBehaviour
{

    /// <summary>
    /// 触发销毁的时间
    /// </summary>
    public float lifeTime = 1f;

    // Use this for initialization
    void Start()
    {
        activeTime = 0;
    }
    private float activeTime;

    // Update is called once per frame
    void Update()
    {
        activeTime += Time.deltaTime;
        // The comparison is strictly greater, so even a lifeTime of 0 waits for the first frame
        // with a positive delta.
        if (activeTime > lifeTime)
        {
            Destroy(gameObject);
        }
    }
}
