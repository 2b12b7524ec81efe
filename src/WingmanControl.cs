/*
 * Keeps a wingman at a fixed offset from a player aircraft found by path and memberId. It snaps
 * there in Start, then eases toward that spot each frame while both the wingman and the player are
 * active.
 */
using UnityEngine;

/// <summary>
/// 僚机控制脚本
/// 脚本功能：根据自身位置跟随自己飞机，缩小版的自机
/// </summary>
public class WingmanControl : MonoBehaviour
{
    /// <summary>
    /// 是否是自己的飞机
    /// </summary>
    public bool isSelf = false;
    public bool isActive = false;
    public string memberId = "";
    /// <summary>
    /// 方位
    /// </summary>
    public Vector2 azimuth = Vector2.left;
    /// <summary>
    /// 距离偏移量
    /// </summary>
    public Vector2 offset=Vector2.zero;
    public int bulletId = 0;
    public int crazyBulletId = 0;

    public GameObject target;
    public AircraftControl targetControl;
    RectTransform rectTransform;
    RectTransform targetTransform;
    void Start()
    {
        if (isSelf)
        {
            target = GameObject.Find("GameCanvas/AircraftGameLayer/playerContainer/Player"+ memberId);
        }
        else
        {
            target = GameObject.Find("GameCanvas/AircraftGameLayer/otherPlayerContainer/Player" + memberId);
        }
        rectTransform = transform.GetComponent<RectTransform>();
         targetTransform=target.transform.GetComponent<RectTransform>();
        targetControl = target.transform.GetComponent<AircraftControl>();
        // Unity multiplies the two vectors component by component, e.g. offset (50, 20) with
        // azimuth left gives (-50, 0).
        rectTransform.anchoredPosition = targetTransform.anchoredPosition + offset * azimuth;
    }

    void Update()
    {
        if (isActive&& targetControl.isActive)
        {
            // Moving a fraction dt*10 of the gap per frame eases the wingman in, covering about a
            // sixth of the gap per frame at 60 frames per second.
            rectTransform.anchoredPosition = Vector2.Lerp(rectTransform.anchoredPosition, targetTransform.anchoredPosition + offset * azimuth, Time.deltaTime*10);
        }
    }
}
