/**
 * 接收通讯层数据的一方
 */
public interface IReceptor
{
    /// <summary>
    /// ICommunication.Init is given the IReceptor that implements these two methods.
    /// </summary>
    void ReceiveData(InstructData data);

    void NotifyHandle(InstructData data);
}

/**
 * 接收处理者
 */
public interface IReceptorHandle
{
}
