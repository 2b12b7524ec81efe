/*
 * Carries the path from a "DebugPath" command received by LogSender.
 */
using System;

public class DebugPathData
{
    public String debugPath { get; set; }
}
