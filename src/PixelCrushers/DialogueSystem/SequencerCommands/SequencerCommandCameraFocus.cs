using PixelCrushers.DialogueSystem.SequencerCommands;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	/// <summary>
	/// Stays running until the camera reports the focus point reached, with fast-forward off
	/// meanwhile.
	/// </summary>
	public class SequencerCommandCameraFocus : SequencerCommand
	{
		public void Start()
		{
			string strFocusName = GetParameter(0);

			// A duration of -1 is passed through when absent, leaving the choice to the camera
			// code.
			float fDuration = -1;
			bool bRelative = false;
			if( Parameters.Length>1 )
			{
				fDuration = GetParameterAsFloat(1, fDuration);
			}
			if( Parameters.Length>2 )
			{
				bRelative = GetParameterAsBool(2);
			}

			DialogController.S.SetFastForwardEnabled(false);
			DialogController.S.CameraFocus( strFocusName, fDuration, bRelative, OnReachFocusPoint );
			// The same handler is given as a callback and subscribed to the event, so it can run
			// twice; unsubscribing first keeps the second run harmless apart from the extra Stop.
			CameraManager.S.CameraFocusFinishedEvent += OnReachFocusPoint;
		}

		private void OnDestroy()
		{
			// If this component is destroyed early, finish up as if the focus point was reached:
			if (IsPlaying) OnReachFocusPoint();
		}

		private void OnReachFocusPoint()
		{
			CameraManager.S.CameraFocusFinishedEvent -= OnReachFocusPoint;

			// Restore fast-forwarding only if the camera is done focusing:
			if (CameraManager.S.focusDataList.Count <= 1)
			{
				DialogController.S.SetFastForwardEnabled(true);
			}
			Stop();
		}
	}
}
