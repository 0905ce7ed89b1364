/*
 * Tests Singleton<T> through a nested probe: the first instance stays as Instance, a second one
 * loses only its component, and destroying the first leaves Instance null.
 */
using UnityEngine;
using Xunit;

public class SingletonTests : GameTest {
    class Probe : Singleton<Probe> { }

    [Fact]
    public void KeepsTheFirstInstanceAndFreesTheSlotWhenItIsDestroyed() {
        Probe first = new GameObject("first").AddComponent<Probe>();
        GameObject secondObject = new GameObject("second");
        Probe second = secondObject.AddComponent<Probe>();
        Engine.RunFrames(1);

        Assert.Same(first, Probe.Instance);
        Assert.True(second == null);          // the duplicate destroyed its component...
        Assert.True(secondObject != null);    // ...but not its GameObject

        Object.Destroy(first.gameObject);
        // Destroy is deferred, so a frame passes before Instance is checked.
        Engine.RunFrames(1);
        Assert.Null(Probe.Instance);
    }
}
