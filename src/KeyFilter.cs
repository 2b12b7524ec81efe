/*
 * Carries the newline-separated prefixes of a "Filter" command for LogSender.
 */
using System;

public class KeyFilter
{
    public String keys { get; set; }
}
