/*
 * Holds a key string and its XML text as a Unity-serializable pair.
 */
using UnityEngine;
using Rewired;

[System.Serializable]
public class InputKeyXmlPair{
	public string key;
	public string xml;
}
