/*
 * Null and emptiness checks on untyped objects.
 */
using System.Collections;

public static class _v
{

    public static bool isNotNull(object obj)
    {
        if (obj != null)
        {
            return true;
        }
        return false;
    }

    public static bool isNull(object obj)
    {
        return isNotNull(obj) ? false : true;
    }

    /// <summary>
    /// Null, an empty string or an ArrayList with no items count as empty. Any other non-null
    /// object, such as an empty List&lt;int&gt; or the string " ", counts as not empty.
    /// </summary>
    public static bool isNotEmpty(object obj)
    {
        if (isNotNull(obj))
        {
            if (obj is string)
            {
                return !((string)obj).Equals("");
            }
            else if (obj is ArrayList)
            {
                return ((ArrayList)obj).Count == 0 ? false : true;
            }
            else
            {
                return true;
            }

        }
        return false;
    }

    public static bool isEmpty(object obj)
    {
        return isNotEmpty(obj) ? false : true;
    }
}
