using System;
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Type kept only so existing scene references still resolve.
/// </summary>
[Obsolete]
public class Level4 : Level {
}
