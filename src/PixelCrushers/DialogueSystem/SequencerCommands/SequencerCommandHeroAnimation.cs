/*
 * Plays a named animation on a hero or, failing that, on a cutscene NPC. HeroManager is searched
 * for a hero first. A cutscene character that is an NPC but not a Hero gets the raw name through
 * SetAnimation. Any other lookup result only logs a warning. For heroes, the name must match an
 * AnimationName member. The command then sets Animator bools and triggers, and every run rewrites
 * the LookUp, Kneel, Sit, Think and Laugh bools, so only the requested pose stays on.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroAnimation : SequencerCommand
	{
		private enum AnimationName
		{
			None,
			Idle,
			GetHit,
			Faint,
			FaintIdle,
			PrepAttack,
			Attack,
			Block,
			Kneel,
			LookUp,
			Convo,
			Sit,
			Think,
			Laugh,
			Bored,
			Upset,
		}

		public void Start()
		{
			string heroName = GetParameter(0);
			string animName = GetParameter(1);

			Hero hero = HeroManager.S.GetHero(heroName);
			if (hero == null)
			{
				// When no hero matches, TryGetNPC may still return a Hero; in that case execution
				// falls through to the hero path below.
				CutsceneCharacter cutsceneChar = HeroManager.S.TryGetNPC(heroName);
				hero = cutsceneChar as Hero;
				if (hero == null)
				{
					NPC npc = cutsceneChar as NPC;
					if (npc == null)
					{
						Debug.LogWarning("Could not find hero or NPC named " + heroName);
					}
					else
					{
						// Parameter 2 controls cross-fading and defaults to true when it is not
						// given.
						bool crossFade = GetParameterAsBool(2, true);
						npc.SetAnimation(animName, crossFade);
					}
					Stop();
					return;
				}
			}

			// Any running conversation animation is stopped before the new name is parsed, even
			// when that name turns out to be None.
			hero.StopConvoAnimations();

			// Enum.Parse is case-sensitive and throws on a name that is not in AnimationName,
			// which ends Start before Stop.
			AnimationName anim = (AnimationName)Enum.Parse(typeof(AnimationName), animName);
			if (anim == AnimationName.None)
			{
				Stop();
				return;
			}

			hero.anim.SetBool("Ground", true);
			hero.anim.SetBool("LookUp", anim == AnimationName.LookUp);
			hero.anim.SetBool("Kneel", anim == AnimationName.Kneel);

			bool isConversationAnimation = false;
			// For example, Bored fires the Bored trigger and marks a conversation animation, while
			// Sit only marks one and relies on the Sit bool set after the switch.
			switch (anim)
			{
				case AnimationName.Idle:
					hero.CancelAttack();
					break;

				case AnimationName.GetHit:
					hero.anim.SetTrigger("GetHit");

					// Flash a red vignette on screen so the player knows they got hit
					DamageManager dmgMgr = Singleton<DamageManager>.Instance;
					dmgMgr.ShowScreenVignette(dmgMgr.playerDamageColor, true, false);
					break;

				case AnimationName.Faint:
					hero.anim.SetTrigger("GetHit");
					hero.anim.SetBool("Faint", true);
					break;

				case AnimationName.FaintIdle:
					{
					hero.anim.SetBool("Faint", true);
					string strFaintIdle = Hero.AnimatorStateID.FaintIdle.ToString();
					hero.anim.Play(strFaintIdle, 0, 0);
					}
					break;

				case AnimationName.PrepAttack:
					hero.anim.SetTrigger("PrepAttack");
					break;

				case AnimationName.Attack:
					hero.anim.SetTrigger("Action");
					break;

				case AnimationName.Block:
					hero.anim.SetTrigger("Action");
					hero.anim.SetBool("Block", true);
					break;

				case AnimationName.Convo:
					isConversationAnimation = true;
					break;

				case AnimationName.Sit:
					isConversationAnimation = true;
					break;

				case AnimationName.Think:
					isConversationAnimation = true;
					break;

				case AnimationName.Laugh:
					isConversationAnimation = true;
					break;

				case AnimationName.Bored:
					isConversationAnimation = true;
					hero.anim.SetTrigger("Bored");
					break;

				case AnimationName.Upset:
					isConversationAnimation = true;
					hero.anim.SetTrigger("Upset");
					break;
			}

			hero.SetConvoAnimation(isConversationAnimation);

			// These bools are written for every animation, so choosing Idle after Sit clears Sit.
			hero.anim.SetBool("Sit", anim == AnimationName.Sit);
			hero.anim.SetBool("Think", anim == AnimationName.Think);
			hero.anim.SetBool("Laugh", anim == AnimationName.Laugh);

			Stop();
		}
	}
}
