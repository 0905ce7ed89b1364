using UnityEngine;
using Xunit;

/// <summary>J27: the level's camera follows the hero and stays inside the room it registered.</summary>
public class CameraTests : GameTest {
    // The room spans x -10..70, y -5..25; at z -20 the 16:9 view is 41.1 x 23.1 units, so the
    // camera's centre is held to x 10.53..49.47, y 6.55..13.45.
    static void AddRoom() {
        Object.FindObjectOfType<Level>().defaultZoomSize = -20f;
        GameObject go = new GameObject("Room");
        go.SetActive(false);
        Room room = go.AddComponent<Room>();
        room.cameraBounds = go.AddComponent<BoxCollider2D>();
        room.cameraBounds.isTrigger = true;
        room.cameraBounds.offset = new Vector2(30, 10);
        room.cameraBounds.size = new Vector2(80, 30);
        go.SetActive(true);
    }

    static Vector2 CameraAfterHeroMovesTo(float x, float y) {
        HeroManager.S.heroes[0].transform.position = new Vector3(x, y, 0);
        Engine.RunFrames(300);
        return CameraManager.S.GetActiveCamera().transform.position;
    }

    [Fact]
    public void CameraFollowsTheHeroInsideTheRoomsBounds() {
        WorldLevel.Play(AddRoom);
        Assert.Equal("Room", RoomManager.S.currentRoom.name);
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
}
