using UnityEngine;
using Xunit;

/// <summary>The level's camera follows the hero and stays inside the room it registered.</summary>
public class CameraTests : GameTest {
    // The level's room laid out wider than the view: it spans x -10..70, y -5..25; at z -20 the 16:9
    // view is 41.1 x 23.1 units, so the camera's centre is held to x 10.53..49.47, y 6.55..13.45.
    static void WideRoom() {
        Object.FindObjectOfType<Level>().defaultZoomSize = -20f;
        Transform cube = GameObject.Find("BGCube").transform;
        cube.position = new Vector3(-10, -5, 0);
        cube.localScale = new Vector3(80, 30, 1);
    }

    static Vector2 CameraAfterHeroMovesTo(float x, float y) {
        HeroManager.S.heroes[0].transform.position = new Vector3(x, y, 0);
        Engine.RunFrames(300);
        return CameraManager.S.GetActiveCamera().transform.position;
    }

    [Fact]
    public void CameraFollowsTheHeroInsideTheRoomsBounds() {
        LevelScene.Play(WideRoom);
        Vector3 cam = CameraManager.S.GetActiveCamera().transform.position;
        Assert.Equal(-20f, cam.z);
        Assert.Equal(10.53f, cam.x, 2);      // hero at the save point (0, 1): held at the room's corner
        Assert.Equal(6.55f, cam.y, 2);

        Vector2 mid = CameraAfterHeroMovesTo(30, 10);
        Assert.Equal(30f, mid.x, 1);
        Assert.Equal(10f, mid.y, 1);
        Vector2 edge = CameraAfterHeroMovesTo(68, 24);
        Assert.Equal(49.47f, edge.x, 2);
        Assert.Equal(13.45f, edge.y, 2);
    }

    // Something that shakes the screen when it appears (an explosion) shakes only a camera that sees it.
    [Theory]
    [InlineData(0f, true)]
    [InlineData(60f, false)]
    public void ShakeOnEnableShakesTheCameraThatSeesIt(float dx, bool shakes) {
        LevelScene.Play(WideRoom);
        Vector2 rest = CameraAfterHeroMovesTo(30, 10);
        GameObject blast = new GameObject("Blast");
        blast.SetActive(false);
        blast.transform.position = new Vector3(30 + dx, 10, 0);
        blast.AddComponent<CameraShakeOnEnable>().cameraShakeParams = new CameraShakeParams();
        blast.SetActive(true);
        float moved = 0f;
        for (int i = 0; i < 10; i++) {
            Engine.RunFrames(1);
            moved = Mathf.Max(moved, Vector2.Distance(CameraManager.S.cameraMain.transform.position, rest));
        }
        Assert.Equal(shakes, moved > 0.01f);
        Assert.True(Vector2.Distance(rest, CameraAfterHeroMovesTo(30, 10)) < 0.02f);   // eased back
    }

    // In middle-point mode two heroes farther apart than the view allows split the screen, each
    // camera on its hero; coming back together merges it.
    [Fact]
    public void HeroesFarApartSplitTheScreenAndMergeItWhenTheyMeet() {
        HeroWorld.Play(true);
        Level level = LevelManager.S.level;
        level.defaultZoomSize = -20f;
        level.constrainToRoomSize = false;
        level.UpdateCameraSettings();
        CameraManager cams = CameraManager.S;
        cams.SetCameraMode(CameraMode.MiddlePoint, true);    // the camera-mode setting
        HeroWorld.Clu.transform.position = new Vector3(0, 1, 0);
        HeroWorld.Bart.transform.position = new Vector3(30, 1, 0);   // the split distance is 20.5 across
        Engine.RunFrames(300);
        Assert.True(cams.GetIsScreenSplit());
        Assert.True(cams.cameraDiagonal.gameObject.activeSelf);
        Assert.NotSame(cams.cameraFocusHero[0], cams.cameraFocusHero[1]);
        foreach (CameraMain cam in new[] { cams.cameraMain, cams.cameraDiagonal }) {   // each half centred on its hero
            Hero hero = cams.cameraFocusHero[cam == cams.cameraMain ? 0 : 1];
            Assert.Equal(hero.transform.position.x, cam.transform.position.x - cam.GetSplitScreenOffset().x, 1);
        }

        HeroWorld.Bart.transform.position = new Vector3(4, 1, 0);
        Engine.RunFrames(300);
        Assert.False(cams.GetIsScreenSplit());
        Assert.False(cams.cameraDiagonal.gameObject.activeSelf);
        Assert.Equal(2f, cams.cameraMain.transform.position.x, 1);  // between the two
    }
}
