// Stand-in for the game's servers: the console program that starts the upgrade server, game server, log monitor and analytics collector on 127.0.0.1 and reads commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        const string Usage =
@"usage: Server.exe [--upgrade <port>] [--game <port>] [--game-http <port>] [--monitor <port>] [--collect <port>]
                  [--content <folder>] [--status <1-4>] [--notice <text>] [--secret <collector app secret>]
                  [--fault <crc|http>] [--down <host:port>[,<host:port>...]]
  port 0 = a free port (the chosen one is printed); a server runs only when its option is given.
commands: status <n> | notice <text> | resver <n> | fault <crc|http|none> | down <host:port>... | filter <prefix>... | debugpath <folder>
          disconnect [client] | close [client] | clients | quit";

        public static int Main(string[] args)
        {
            Dictionary<string, string> opt = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--") || i + 1 >= args.Length)
                {
                    Console.WriteLine(Usage);
                    return 1;
                }
                opt[args[i].Substring(2)] = args[++i];
            }
            Func<string, int> port = k => opt.ContainsKey(k) ? int.Parse(opt[k]) : -1;
            string v;

            GameServer game = null;
            LogMonitor monitor = null;
            UpgradeServer upgrade = null;
            if (port("game") >= 0) (game = new GameServer(port("game"), port("game-http"))).Start();
            if (port("monitor") >= 0) (monitor = new LogMonitor(port("monitor"))).Start();
            if (port("collect") >= 0) new Collector(port("collect"), opt.TryGetValue("secret", out v) ? v : "").Start();
            if (port("upgrade") >= 0)
            {
                upgrade = new UpgradeServer(port("upgrade"), opt.TryGetValue("content", out v) ? v : null);
                if (opt.TryGetValue("status", out v)) upgrade.Status = int.Parse(v);
                if (opt.TryGetValue("notice", out v)) upgrade.Notice = v;
                if (opt.TryGetValue("fault", out v)) upgrade.Fault = v;
                if (opt.TryGetValue("down", out v)) upgrade.DownHosts.AddRange(v.Split(','));
                if (game != null) upgrade.GamePort = game.Port;
                if (monitor != null) upgrade.MonitorPort = monitor.Port;
                upgrade.Start();
            }
            Console.WriteLine("ready");

            while (true)
            {
                string line = Console.ReadLine();
                if (line == null)
                {
                    Thread.Sleep(Timeout.Infinite); // no console: run until killed
                }
                string[] w = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                string arg = w.Length > 1 ? w[1] : "";
                int n;
                int.TryParse(arg, out n);
                switch (w[0])
                {
                    case "quit":
                    case "exit":
                        if (upgrade != null) upgrade.Stop();
                        return 0;
                    case "status":
                        if (upgrade != null) upgrade.Status = n;
                        break;
                    case "notice":
                        if (upgrade != null) upgrade.Notice = arg;
                        break;
                    case "resver": // a new resource version: the script bundles are built again from the edited Lua
                        if (upgrade != null) { Content.Build(upgrade.ContentDir, false); upgrade.ResVer = n; }
                        break;
                    case "fault":
                        if (upgrade != null) upgrade.Fault = arg == "none" ? "" : arg;
                        break;
                    case "down":
                        if (upgrade != null) { upgrade.DownHosts.Clear(); upgrade.DownHosts.AddRange(arg.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)); }
                        break;
                    case "filter":
                        if (monitor != null) monitor.SendFilter(arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case "debugpath":
                        if (monitor != null) monitor.SendDebugPath(arg);
                        break;
                    case "disconnect":
                        if (game != null) game.Disconnect(n);
                        break;
                    case "close":
                        if (game != null) game.Close(n);
                        break;
                    case "clients":
                        if (game != null) Console.WriteLine("[game] clients: {0}", string.Join(" ", game.Clients));
                        break;
                    default:
                        Console.WriteLine(Usage);
                        continue;
                }
                Console.WriteLine("ok");
            }
        }
    }
}
