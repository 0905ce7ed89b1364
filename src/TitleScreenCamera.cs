using UnityEngine;

// (NOTE) This script must be placed on the camera that TitleScreen is controlling
public class TitleScreenCamera : MonoBehaviour {
  public TitleScreen titleScreen;

  /// <summary>
  /// Animation event handlers that forward the intro steps to the title screen.
  /// </summary>
  void GutsLogoEvent()
  {
    titleScreen.ShowGutsLogo();
  }

  void HumbleLogoEvent()
  {
    titleScreen.ShowHumbleLogo();
  }

  void AegisLogoEvent()
  {
    titleScreen.ShowAegisLogo();
  }

  void ShowTitleEvent()
  {
    titleScreen.ShowTitleGroup();
  }
}
