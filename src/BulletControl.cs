/*
 * Moves a UI bullet along its z rotation each frame and reports hits and exits to Lua through
 * collisionLuaBack. With a targetEnemy, it turns toward the target under GTools.getRotaAngle and
 * snaps straight at it after its first hit. It drops the target once the enemy is inactive or off
 * screen. A hit is reported either from proximity in Update or from CollideControl's trigger
 * through onCollide, and leaving the screen is reported with enemy index -1.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

public class BulletControl : MonoBehaviour
{
    public bool isActive = false;
    public int indexId = 0;    
    public int bulletType;                  // 1 普通子弹 2 追踪子弹
    public int hitCount = 0;
    public float bulletSpeed;               // 子弹的速度
    public string blastPfbName;             // 击中爆炸的特效
    public LuaFunction collisionLuaBack = null;    
    public GameObject targetEnemy = null;   // 锁定的目标
    /// <summary>
    /// Grows by 20 per second of tracking and is passed to GTools.getRotaAngle.
    /// </summary>
    public float maxPerAngle = 0;
    public bool isExhibition = false;       // 是否为展示用

    private Vector2 canvasSize = Vector2.zero;
    private RectTransform rectTransform = null;

    void Start()
    {
        // The canvas size is read once; both screen checks compare against it.
        canvasSize = GameObject.Find("Canvas").GetComponent<RectTransform>().sizeDelta;
        rectTransform = this.transform.GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        // Re-enabling a bullet starts it with no target, no hits and no accumulated turn.
        hitCount = 0;
        maxPerAngle = 0;
        targetEnemy = null;
    }

    void Update()
    {
        if (isActive) {
            float angleZ = this.transform.rotation.eulerAngles.z;
            if (targetEnemy) {
                EnemyControl enemyControl = targetEnemy.transform.GetComponent<EnemyControl>();
                if (enemyControl.isActive && enemyControl.isInScreen()) {
                    maxPerAngle += Time.deltaTime * 20f;
                    Vector3 targetPos = targetEnemy.transform.position;
                    float targetAngle = GTools.getAngle(this.transform.position, targetPos);
                    // After the first hit, the bullet points directly at the new target instead of
                    // turning gradually.
                    if (hitCount > 0) {
                        angleZ = targetAngle;
                    } else {
                        angleZ = GTools.getRotaAngle(angleZ, targetAngle, maxPerAngle);
                    }

                } else {
                    targetEnemy = null;
                }
            } 
            // An angle of 0 points along +x and 90 along +y.
            Vector3 direction = Quaternion.Euler(0f, 0f, angleZ) * Vector3.right;
            this.transform.rotation = Quaternion.Euler(0f, 0f, angleZ);


            Vector3 movement = direction * bulletSpeed * Time.deltaTime;

            this.transform.position += movement;

            // 检测地图碰撞
            if (targetEnemy) {
                // A squared distance below 10 means within about 3.16 world units.
                if ((this.transform.position - targetEnemy.transform.position).sqrMagnitude < 10f) {
                    EnemyControl enemyControl = targetEnemy.transform.GetComponent<EnemyControl>();
                    ++hitCount;
                    // Clearing the target stops tracking and prevents the same contact from
                    // reporting again next frame.
                    targetEnemy = null;
                    collisionLuaBack.Call(this.bulletType, enemyControl.indexId, blastPfbName);
                }
            }

            if (isOutScreen()) {
                // This repeats every frame while the bullet stays active outside the bounds.
                collisionLuaBack.Call(this.bulletType, -1, "");
            }
        }
    }

    /*
     * 外部触发碰撞子弹;
     */
    public void onCollide(EnemyControl enemy) {
        if (isActive && enemy && enemy.isActive && isInScreen()) {
            // While locked on a different enemy that is still active, contacts with other enemies
            // are ignored; an inactive target does not block them.
            if (targetEnemy) {
                EnemyControl enemyControl = targetEnemy.transform.GetComponent<EnemyControl>();
                if (enemyControl.isActive) {
                    if (enemyControl.indexId != enemy.indexId) {
                        return;
                    }
                }
            }
            ++hitCount;
            targetEnemy = null;
            collisionLuaBack.Call(this.bulletType, enemy.indexId, blastPfbName);
        }
    }

    public bool isInScreen() {
        // In x, the bounds allow 30 units past the half canvas: a 1080-wide canvas gives |x| <
        // 570.
        return (Mathf.Abs(rectTransform.anchoredPosition.x) < canvasSize.x / 2 + 30 &&
                Mathf.Abs(rectTransform.anchoredPosition.y) < canvasSize.y /2 );
    }

    public bool isOutScreen() {
        if (isExhibition) {
            // Exhibition bullets use a fixed y limit of 1000 instead of the canvas height.
            return (Mathf.Abs(rectTransform.anchoredPosition.x) > canvasSize.x || 
                Mathf.Abs(rectTransform.anchoredPosition.y) > 1000);
        } else {
            // These exit limits are the full canvas size, twice the half-size used by isInScreen,
            // so a 1920-tall canvas exits at |y| > 1920.
            return (Mathf.Abs(rectTransform.anchoredPosition.x) > canvasSize.x ||
               Mathf.Abs(rectTransform.anchoredPosition.y) > canvasSize.y);
        }
    }
}
