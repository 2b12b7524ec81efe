/**
 * 投递到主线程执行的方法
 */
public delegate void Runable();
