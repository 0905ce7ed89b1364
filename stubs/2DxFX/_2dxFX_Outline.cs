// Stand-in for 2DxFX's _2dxFX_Outline sprite effect: holds its outline colour; draws nothing.
using UnityEngine;

public class _2dxFX_Outline : MonoBehaviour {
    public Color _ColorX;
}
