using UnityEngine;
using UnityEngine.UI;
using Xunit;
public class ZzThero : GameTest {
    [Fact]
    public void Probe() {
        HeroWorld.Play(true);
        HeroGUI g = MenuManager.S.GetTopBarUI().playerHealth;
        System.Console.Error.WriteLine("PROBE intro=" + LevelManager.S.level.IsIntroSequenceActive() + " ph=" + g.gameObject.activeSelf + " portraitsAnchor=" + MenuManager.S.GetTopBarUI().portraitsAnchor.activeSelf + " trans=" + (g.GetComponent<UITransition>() != null));
        Engine.RunFrames(60);
        System.Console.Error.WriteLine("PROBE intro=" + LevelManager.S.level.IsIntroSequenceActive() + " ph=" + g.gameObject.activeSelf);
    }
}
