/*
 * An empty Unity PropertyAttribute marker that holds no data or logic.
 */
using UnityEngine;

public class BurstIDAttribute : PropertyAttribute
{
    public BurstIDAttribute ()
    {
    }
}
