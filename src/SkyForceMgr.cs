/*
 * Singleton helper that maps a point to an enemy. It hits a 2D collider and checks that the
 * collider's parent is named EnemyCollision. It then walks three parents up to EnemyControl and
 * returns that enemy's indexId while it is active, or 0 for any miss.
 */
using UnityEngine;
using XLua;

[LuaCallCSharp(GenFlag.No)]
public class SkyForceMgr
{

    static SkyForceMgr s_instance;
    SkyForceMgr()
    {

    }

    public static SkyForceMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new SkyForceMgr();
            }
            return s_instance;
        }
    }
    //检测是否点击的是敌机攻击区
    public int checkClickEnemy(Vector2 position)
    {
        Collider2D collider = Physics2D.OverlapPoint(position);
        if (collider )
        {
            if (collider.transform.parent.name == "EnemyCollision")
            {
               EnemyControl enemyControl=collider.transform.parent.parent.parent.GetComponent<EnemyControl>();
                if (enemyControl.isActive)
                {
                    return enemyControl.indexId;
                }
            }
        }
        return 0;
    }
}
