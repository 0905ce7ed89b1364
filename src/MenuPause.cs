using Rewired;
using Rewired.UI;
using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete]
public class MenuPause : Menu
{}
