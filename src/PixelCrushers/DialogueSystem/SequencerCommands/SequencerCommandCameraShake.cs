/*
 * Shakes the main camera once and stops without waiting for the shake to end. Parameters 0, 1 and
 * 2 give duration, magnitude and speed; each falls back to CameraManager's defaultShakeParams when
 * it is not given.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandCameraShake : SequencerCommand
	{
		#region MonoBehaviour

		public void Start()
		{
			CameraManager cameraMgr = CameraManager.S;
			CameraShakeParams defaults = cameraMgr.defaultShakeParams;

			float fDuration = GetParameterAsFloat(0, defaults.duration);
			float fMagnitude = GetParameterAsFloat(1, defaults.magnitude);
			float fSpeed = GetParameterAsFloat(2, defaults.speed);

			cameraMgr.cameraMain.DoShake(fDuration, fMagnitude, fSpeed, -1);

			Stop();
		}

		#endregion
	}
}
