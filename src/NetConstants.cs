/// <summary>
/// Holds mutable static network settings shared across the program: the session id written by
/// InstructionBrideg, the packet merge time, the device id, the current UI tag, the protocol index,
/// the signing key and the protocol print flag. It also defines the system module id and the action
/// codes that InstructionBrideg.NotifyHandle and NotifyCenter compare incoming and outgoing
/// instructions against. None of the fields are readonly, so any code can reassign them. The Make
/// overloads build an empty ProtocolData, or an InstructData tagged with a module byte and action
/// short. For example, NotifyCenter.Logout uses Make(MODULE_SYS, ACTION_LOGOUT).
/// </summary>
class NetConstants
{
    //服务器session会话ID
    public static string SESSION_ID = "";
    //合并数据包的时间
    public static int MERGE_PACKECT_TIME = 70;
    //设备id
    public static string DEVICE_ID = "";
    //当前ui（包括大厅.游戏场)
    public static string CURRENT_UI_TAG = "";
    //协议编号
    public static int PROTOCOL_INDEX = 0;

    public static string SIGN_KEY = "SIGN_KEY_PLACEHOLDER";

    public static bool PRINT_PROTOCOL = true;

    //Model
    //系统公用模块0x01
    public static byte MODULE_SYS = 0x01;
    //同步服务器数据
    public static short ACTION_SYNC = 0x00;
    //服务端返回错误信息
    public static short ACTION_SYS_ERROR = 0x01;
    //心跳包
    public static short ACTION_HEART = 0x02;
    //心跳包返回
    public static short ACTION_HEART_CALLBACK = 0x03;
    //连接服务器成功
    public static short ACTION_CONNECT_SUCCESS = 0x04;
    //连接服务早失败
    public static short ACTION_CONNECT_FAIL = 0x05;
    // 被动断开连接
    public static short ACTION_NET_DISCONNECT = 0x06;
    //心跳包超时被服务器剔除
    public static short ACTION_SERVER_NET_DISCONNECT = 0x07;
    //退出登录
    public static short ACTION_LOGOUT = 0x08;
    //未登录，暂时采用http登录，所以没有短连接
    public static short ACTION_NOT_LOGINED = 0x09;
    // http请求发送成功
    public static short ACTION_HTTP_CONNECT_SUCCESS = 0x0A;
    //离线挂机
    public static short ACTION_OFFLINE = 0x12;
    //恢复在线
    public static short ACTION_ONLINE = 0x13;
    /**
	客户端错误日志
	说明:客户端UnityException需要上报到服务器后台
	**/
    public static short ACTION_CLIENT_THROW_LOG = 0x16;
    //获取服务器连接的ip
    public static short ACTION_CONNECTED_IP = 100;
    /**
     * 重连成功
     */
    public static short ACTION_RECONNECT_SUCCESS = 0x65;



    public static ProtocolData Make()
    {
        return new ProtocolData();
    }
    
    public static InstructData Make(byte model, short action)
    {
        return new InstructData(model, action);
    }
}
