/*
 * Returns the camera from its current focus while dialogue fast-forward is switched off, and waits
 * for CameraManager's CameraFocusFinishedEvent before stopping. Start subscribes before calling
 * CameraFocusReturn, so a finish raised during that call still reaches the handler. If the focus
 * list is empty, it only warns and stops at once.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandCameraFocusReturn : SequencerCommand
	{
		#region MonoBehaviour

		public void Start()
		{
			CameraManager mgr = CameraManager.S;

			if( mgr.focusDataList.Count>0 )
			{
				DialogController.S.SetFastForwardEnabled( false );
				mgr.CameraFocusFinishedEvent += OnCameraFocusFinished;
				mgr.CameraFocusReturn();
			}
			else
			{
				Debug.LogWarning("SequencerCommandCameraFocusReturn: Ignoring - camera is not focusing anything");
				Stop();
			}
		}

		/// <summary>
		/// When destroyed while still playing, it cancels the focus and runs the normal finish
		/// path, so fast-forward is turned back on.
		/// </summary>
		private void OnDestroy()
		{
			// If this component is destroyed early, cancel the camera focus and finish up:
			if (IsPlaying)
			{
				CameraManager.S.CancelCameraFocus();
				OnCameraFocusFinished();
			}
		}

		#endregion


		#region Callbacks

		protected void OnCameraFocusFinished()
		{
			// Unsubscribes first so that a later focus finish cannot call back into this command.
			CameraManager.S.CameraFocusFinishedEvent -= OnCameraFocusFinished;
			DialogController.S.SetFastForwardEnabled( true );
			Stop();
		}

		#endregion
	}
}
