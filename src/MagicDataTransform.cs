/*
 * Two static conversions that ignore their input and always return an empty string.
 */
using UnityEngine;

public class MagicDataTransform
{

    public static string ServerToClient(string sourceStr)
    {
        return "";
    }

    public static string ClientToServer(string sourceStr)
    {
        return "";
    }
}
