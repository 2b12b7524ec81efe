/*
 * Forwards 2D trigger contacts to the owning BulletControl, taking the EnemyControl from the
 * collider's great-grandparent transform.
 */
using UnityEngine;

public class CollideControl : MonoBehaviour
{
    public BulletControl bulletControl = null;
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    private void OnTriggerEnter2D(Collider2D collider2D)
    {
        EnemyControl enemyControl = collider2D.transform.parent.parent.parent.GetComponent<EnemyControl>();   
        bulletControl.onCollide(enemyControl);
    }
}
