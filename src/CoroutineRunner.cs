/*
 * A MonoBehaviour subclass with no members of its own; its constructor does nothing.
 */
using UnityEngine;

public class CoroutineRunner : MonoBehaviour
{
    public CoroutineRunner()
    {

    }
}
