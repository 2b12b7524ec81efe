/*
 * Scrolls two terrain pieces downward in an endless loop: the current piece moves down by speed
 * per second, and the other is kept switchDistance above it. Only the first two entries of
 * terrainList are used.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// 地形滚动
/// </summary>
public class TerrainRolling : MonoBehaviour
{
    /// <summary>
    /// 滚动速度
    /// </summary>
    public float speed=1;
    public float switchDistance;
    public List<GameObject> terrainList;

    private GameObject curShowTarrain;
    private GameObject nextShowTarrain;
    private int cycleTimes = 0;
    // Use this for initialization
    void Start()
    {
        cycleTimes = 0;
        curShowTarrain = terrainList[cycleTimes % 2];
        nextShowTarrain = terrainList[cycleTimes % 2 + 1];
        nextShowTarrain.transform.localPosition = new Vector3(0, switchDistance, 0);
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = curShowTarrain.transform.localPosition;
        Vector3 newpos = new Vector3(pos.x, pos.y - Time.deltaTime * speed, pos.z);
        curShowTarrain.transform.localPosition = newpos;
        nextShowTarrain.transform.localPosition = new Vector3(newpos.x, newpos.y + switchDistance, newpos.z);
        // Once the current piece falls below -switchDistance the roles swap, e.g. with
        // switchDistance 10, current at -10.1 puts the other at -0.1, and that piece becomes
        // current.
        if (curShowTarrain.transform.localPosition.y<-switchDistance)
        {
            cycleTimes++;
            curShowTarrain = terrainList[cycleTimes % 2 == 0 ? 0 : 1];
            nextShowTarrain = terrainList[cycleTimes % 2 == 0 ? 1 : 0];
        }
    }
}
