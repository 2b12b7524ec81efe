using System.Collections;
using UnityEngine;

/// <summary>
/// One named timer of SchedulerMgr: waits startInterval, then calls the callback every
/// timeInterval seconds, runCount times (0 = until stopped; an interval of 0 = every frame).
/// </summary>
public class SchedulerData
{
    private float startInterval;
    private int runCount;
    private float timeInterval;
    private SchedulerCallback callback;

    public IEnumerator handle;

    public SchedulerData(float startInterval, int runCount, float timeInterval, SchedulerCallback cb)
    {
        this.startInterval = startInterval;
        this.runCount = runCount;
        this.timeInterval = timeInterval;
        this.callback = cb;
    }

    public IEnumerator RunFunction()
    {
        if (startInterval > 0)
        {
            yield return new WaitForSeconds(startInterval);
        }
        int count = 0;
        while (true)
        {
            callback();
            count++;
            if (runCount > 0 && count >= runCount)
            {
                yield break;
            }
            yield return timeInterval > 0 ? new WaitForSeconds(timeInterval) : null;
        }
    }
}
