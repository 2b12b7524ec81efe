/**
 * 发送方式的包装
 */
internal interface ISendWrapper
{
    /// <summary>
    /// Takes one InstructData, where ICommunication.Send takes the model, action and buffer
    /// separately.
    /// </summary>
    bool Send(InstructData instructData);

    void Dispose();
}
