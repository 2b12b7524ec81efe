/*
 * Envelope for monitor packets: Action names the command and Data holds its payload.
 */
using System;

public class LogProtocalData
{
    public String Action { get; set; }
    public System.Object Data { get; set; }
}
