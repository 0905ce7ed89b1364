using UnityEngine;
using Rewired;
using DG.Tweening;
using UnityEngine.EventSystems;

[System.Serializable]
public class InputKeyXmlPair{
	public string key;
	public string xml;
}
