/// <summary>
/// Holds one download entry: URL prefix, file name, byte size, expected CRC32 and flags.
/// </summary>
public class ResCfgData
{
	public string urlPath
	{
		get;
		set;
	}

	public string path
	{
		get;
		set;
	}

	public string name
	{
		get;
		set;
	}

	public int size
	{
		get;
		set;
	}
	
	public long crc
	{
		get;
		set;
	}

	public int isCfg
	{
		get;
		set;
	}
}
