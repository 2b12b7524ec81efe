/**
 * 一条通讯通道（socket 或 http）
 */
internal interface ICommunication
{
    /// <summary>
    /// Takes the server to talk to and an IReceptor, whose ReceiveData and NotifyHandle take
    /// InstructData.
    /// </summary>
    void Init(ServerData serverInfo, IReceptor receptor);

    void Connect(int connectTimeout);

    void CannelConnect();

    bool Send(byte model, short action, IoBuffer data);

    bool Send(byte model, short action, IoBuffer data, Callback<Message> callback);

    void Dispose();
}
