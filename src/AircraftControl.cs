/*
 * Each frame while isActive, eases an aircraft's RectTransform toward targetPosition. The player's
 * own aircraft (isSelf) closes in faster and also shifts the background opposite to its x and the
 * camera along it, giving a parallax effect. Other aircraft ease more slowly.
 */
using UnityEngine;

public class AircraftControl : MonoBehaviour
{
    public bool isSelf = false;
    public bool isActive = false;
    public Vector2 targetPosition = Vector2.zero;
    public int bulletId = 0;
    public int crazyBulletId = 0;
    public string wingmanName;
    public GameObject cameraMan;
    public GameObject bgNode;
    void Start()
    {
        // Both objects are found by scene path and are needed by Update for an isSelf aircraft.
        cameraMan = GameObject.Find("GameCamera");
        bgNode = GameObject.Find("GameCanvas/AircraftGameLayer/bgContainer");
    }

    void Update()
    {
        if (isActive) {
            RectTransform rectTransform = this.transform.GetComponent<RectTransform>();
            if (isSelf) {
                // At 60 fps the factor 10 * deltaTime closes about 17% of the remaining gap per
                // frame.
                Vector2 localPt = Vector2.Lerp(rectTransform.anchoredPosition, targetPosition, Time.deltaTime * 10f);
                rectTransform.anchoredPosition = localPt;
                // The background moves by -5% of x and the camera by +10% of x, with the camera's
                // z fixed at -1500.
                bgNode.transform.position = new Vector3(-localPt.x * 0.05f, 0f, 0f);
                cameraMan.transform.position = new Vector3(localPt.x * 0.1f, 0f, -1500f);
            } else {
                // At 60 fps, 2.5 * deltaTime closes about 4% of the gap per frame.
                Vector2 localPt = Vector2.Lerp(rectTransform.anchoredPosition, targetPosition, Time.deltaTime * 2.5f);
                rectTransform.anchoredPosition = localPt;
            }
        }
    }
}
