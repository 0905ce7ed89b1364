/*
 * Moves and scales a named scene object toward another named object over the duration in parameter
 * 2, and stops when the tween completes. GameObject.Find locates both objects, and a missing one
 * logs a warning and stops. LeanTween feeds 0 to 1 into UpdateTween, which lerps from the saved
 * start toward the target's current position and scale, so a moving target is followed.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandTweenToTarget : SequencerCommand
	{
		private Vector3 startPos;
		private Vector3 startScale;

		private Transform subject;
		private Transform target;

		private void Start()
		{
			//get the subject
			string objectName = GetParameter(0);
			GameObject subjectObject = GameObject.Find(objectName);
			if (subjectObject == null)
			{
				Debug.LogWarning("Can't find gameObject named " + objectName);
				Stop();
				return;
			}

			//find the target
			string targetName = GetParameter(1);
			GameObject targetObject = GameObject.Find(targetName);
			if (targetObject == null)
			{
				Debug.LogWarning("Can't find gameObject named " + targetName);
				Stop();
				return;
			}

			//set the duration
			float duration = GetParameterAsFloat(2);

			subject = subjectObject.transform;
			target = targetObject.transform;

			startPos = subject.position;
			startScale = subject.localScale;

			LeanTween.value(subjectObject, UpdateTween, 0f, 1f, duration).setOnComplete(Stop);
		}

		private void UpdateTween(float t)
		{
			// If either object is destroyed partway through, the command stops instead of touching
			// a destroyed Transform.
			if (subject == null || target == null)
			{
				Stop();
				return;
			}

			subject.position = Vector3.Lerp(startPos, target.position, t);
			subject.localScale = Vector3.Lerp(startScale, target.localScale, t);
		}
	}
}
