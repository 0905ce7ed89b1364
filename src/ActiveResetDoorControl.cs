using UnityEngine;

/// <summary>
/// Door that closes on its own delayCloseTime seconds after opening fully, with its own closing
/// speed and sounds.
/// </summary>
public class ActiveResetDoorControl : ActiveDoorControl
{
	public float closeSpeed;
    public string sfx_activate = "event:/prop/door_spike_activate";
    public string sfx_impact = "event:/prop/door_spike_impact";

    protected override void OpenDoor()
	{
		// Checks the base guard first, so the activate sound plays only when an open actually begins.
		if (IsOpenOrOpening())
			return;
				
		base.OpenDoor();
		MusicManager.S.PlayShot(sfx_activate, transform.position);
	}
	
	protected override void OnMoveFinished()
	{
		base.OnMoveFinished();
		if (isOpenDoor)
		{
			MusicManager.S.PlayShot(sfx_impact, transform.position);
			Invoke("CloseDoor", delayCloseTime);
		}		
	}
}
