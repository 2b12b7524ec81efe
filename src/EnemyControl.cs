/*
 * Turns an enemy's "model" child to face its direction of travel. While isActive and faceLock is
 * off, each frame's movement is measured from the last world position. isInScreen is what bullets
 * use to decide whether the enemy can still be tracked.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

public class EnemyControl : MonoBehaviour
{
    public bool isActive = false;
    public bool faceLock = false;

    public int indexId = 0;
    public LuaFunction hitedLuaBack = null;
    public string blastPfbName;
    public Text lblDebugInfo;
    public string debugStr;

    public GameObject touchNode;
    private GameObject model;
    float angleZ = 0f;
    Vector3 lastLocalPos = Vector3.zero;
    Vector3 lastPosition = Vector3.zero;
    private Vector2 canvasSize = Vector2.zero;
    private RectTransform rectTransform = null;
    void Start()
    {
        model = this.transform.Find("model").gameObject;
        canvasSize = GameObject.Find("Canvas").GetComponent<RectTransform>().sizeDelta;
        rectTransform = this.transform.GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    void Update()
    {
        if (isActive && faceLock == false) {
            Vector3 delta = this.transform.position - lastPosition;
            // When the enemy has not moved, the old facing is kept, which also avoids dividing by
            // a zero magnitude in getAngle.
            if (delta.sqrMagnitude > 0f) {
                lastLocalPos = this.transform.InverseTransformPoint(lastPosition);
                angleZ =getAngle(new Vector2(delta.x, delta.y));
                model.transform.rotation = Quaternion.Euler(0f, 0f, angleZ);
            } 
            // Updated even when nothing moved, so the next frame measures only its own movement.
            lastPosition = this.transform.position;
        }
    }

    private float getAngle(Vector2 pt)
    {
        // 57.29578 is degrees per radian; Acos gives 0 to 180, and the sign of y then picks the
        // half circle.
        float angle = (57.29578f * Mathf.Acos(pt.x / pt.magnitude));
        if (pt.y < 0f)
        {
            angle = -angle;
        }
        if (angle < 0f)
        {
            // The result is mapped to 0 to 360: a downward vector (0, -1) gives 90, then -90, then
            // 270.
            angle = 360f + angle;
        }

        return angle;
    }

    public bool isInScreen() {
        // Unlike BulletControl's check, this uses the exact half canvas with no margin.
        return (isActive == true && 
                rectTransform && 
                (Mathf.Abs(rectTransform.anchoredPosition.x) < canvasSize.x / 2 &&
               Mathf.Abs(rectTransform.anchoredPosition.y) < canvasSize.y / 2));
    }
}
