using XLua;

/**
 * 定时器回调
 */
[CSharpCallLua]
public delegate void SchedulerCallback();
