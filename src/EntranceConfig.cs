/*
 * Holds a client version and an ordered list of upgrade server URLs, and picks one of them by
 * index, falling back to the first. The static Gen methods return configurations built by
 * GamesCfgUtil for the release, pre-deploy and deploy setups.
 */
using System.Collections.Generic;

public class EntranceConfig
{
    public int ClientVer { get; set; }
    public string ClientVerStr { get; set; }
    public int ResVer { get; set; }
    public List<string> UpgradeServers { get; set; }

    public EntranceConfig()
    {
        ResVer = 0;
        UpgradeServers = new List<string>();
    }

    public void AddServer(params string[] args)
    {
        foreach (string arg in args)
        {
            UpgradeServers.Add(arg);
        }
    }

    /// <summary>
    /// An index at or past Count falls back to 0. For example, index 3 with two servers returns the
    /// first one. A negative index is not remapped, and an empty list fails on the lookup because
    /// index 0 does not exist.
    /// </summary>
    public string GetUrl(int index)
    {
        _l.l("get url:" + index);
        if (UpgradeServers.Count <= index)
        {
            index = 0;
        }
        return UpgradeServers[index];
    }

    public static EntranceConfig GenRelease()
    {
        return GamesCfgUtil.Instance.getReleaseServerCfg();
    }

    public static EntranceConfig GenPreDeploy()
    {
        return GamesCfgUtil.Instance.getPreDeployServerCfg();
    }

    public static EntranceConfig GenDeploy()
    {
        return GamesCfgUtil.Instance.getDeployServerCfg();
    }
}
