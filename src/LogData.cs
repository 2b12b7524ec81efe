/*
 * One queued log line, batched by LogSender into a "Log" packet.
 */
using System;

public class LogData
{
    public int id { get; set; }
    public String level { get; set; }
    public String time { get; set; }
    public String tag { get; set; }
    public String msg { get; set; }
}
