/*
 * Calls EnemyLevelManager.S.StartTowerDefense(0), ignores any parameters, and stops at once.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandStartTD : SequencerCommand
	{
		private void Start()
		{
			EnemyLevelManager.S.StartTowerDefense(0);
			Stop();
		}
	}
}
