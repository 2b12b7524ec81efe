/**
 * 带一个参数的回调
 */
public delegate void Callback<T>(T arg);
