using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TitleScene;

/// <summary>
/// Switches, doors and pressure switches laid in a running level (LevelFlowTests' LevelScene),
/// built as their prefabs are; the engine's part is played by calling the trigger callbacks.
/// </summary>
public class WorldTests : GameTest {
    /// <summary>A door prefab: its box (1 x 3) sets how far it slides up.</summary>
    static ActiveDoorControl Door(string name, Vector3 position) {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = new Vector2(1, 3);
        go.AddComponent<SpriteRenderer>();
        ActiveDoorControl door = go.AddComponent<ActiveDoorControl>();
        door.doorDirection = DoorSwitchDirections.UP;
        door.openSpeed = 6f;
        door.activeIcons = new SpriteRenderer[0];
        return door;
    }

    static WeightActiveSwitch Plate(string name, Vector3 position, int layer, params ActiveObject[] targets) {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        WeightActiveSwitch plate = go.AddComponent<WeightActiveSwitch>();
        plate.switchBody = Child("Body", go.transform);
        plate.interactiveLayer = 1 << layer;
        plate.activeItems = targets;
        return plate;
    }

    static Collider2D Crate(Vector3 position) {
        GameObject go = new GameObject("Crate");
        go.layer = Layers.Building;
        go.transform.position = position;
        return go.AddComponent<BoxCollider2D>();
    }

    static Collider2D HeroCollider() { return HeroManager.S.heroes[0].GetComponent<Collider2D>(); }

    /// <summary>A pressure plate for the target, with a crate set down on it after a frame.</summary>
    static void CrateOnPlate(ActiveObject target) {
        WeightActiveSwitch plate = Plate("Plate", new Vector3(20, 0, 0), Layers.Building, target);
        Collider2D crate = Crate(plate.transform.position);
        Engine.RunFrames(1);
        plate.SendMessage("OnTriggerEnter2D", crate);
    }

    [Fact]
    public void SwitchOpensItsDoorAndPressureSwitchActivatesItsTarget() {
        LevelScene.Play();
        ActiveDoorControl door = Door("Door", new Vector3(8, 0, 0));
        GameObject sw = new GameObject("Switch");
        sw.transform.position = new Vector3(3, 0, 0);
        BoxCollider2D swCollider = sw.AddComponent<BoxCollider2D>();
        InteractiveSwitch button = sw.AddComponent<InteractiveSwitch>();
        button.interactiveLayer = 1 << Layers.PlayerWeapon;
        button.activeObjects = new ActiveObject[] { door };
        button.bindSwitches = new InteractiveSwitch[0];
        button.isOneTimeSwitch = true;
        Engine.RunFrames(1);
        Pad.Tap(InputActionID.Attack);                       // Clu's shot
        Object.FindObjectOfType<Projectile>().SendMessage("OnTriggerEnter2D", swCollider);   // hits the switch
        Assert.False(swCollider.enabled);
        Engine.RunFrames(5);
        Assert.Equal(0f, Time.timeScale);                    // the camera pans to the door
        Assert.Equal(CameraStatuses.LERPING, CameraManager.S.cameraStatus);
        Engine.RunFrames(240);
        Assert.Equal(new Vector3(8, 3, 0), door.transform.position);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CameraStatuses.NORMAL, CameraManager.S.cameraStatus);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);

        // A pressure switch holds a door (no camera focus) open while the hero stands on it.
        ActiveDoorControl gate = Door("Gate", new Vector3(-8, 0, 0));
        gate.focusCamera = false;
        WeightActiveSwitch weight = Plate("PressurePlate", new Vector3(20, 0, 0), Layers.Player, gate);
        GameObject plate = weight.gameObject;
        Engine.RunFrames(1);
        Hero hero = HeroManager.S.heroes[0];
        hero.transform.position = plate.transform.position;
        plate.SendMessage("OnTriggerEnter2D", HeroCollider());
        Engine.RunFrames(60);
        Assert.True(weight.isBeenTriggered);
        Assert.Equal(new Vector3(-8, 3, 0), gate.transform.position);
        Assert.Equal(new Vector3(20, -0.4f, 0), weight.switchBody.transform.position);
        plate.SendMessage("OnTriggerExit2D", HeroCollider());   // still on the plate: kept
        Assert.True(weight.isBeenTriggered);
        hero.transform.position = new Vector3(0, 1, 0);
        plate.SendMessage("OnTriggerExit2D", HeroCollider());
        Engine.RunFrames(60);
        Assert.False(weight.isBeenTriggered);
        Assert.Equal(new Vector3(-8, 0, 0), gate.transform.position);

        // A wind switch that springs back at once presses the switch bound to it too, which opens
        // its one-time door; the wind it started stops again as it springs back.
        ActiveDoorControl bound = Door("BoundDoor", new Vector3(-12, 0, 0));
        bound.focusCamera = false;
        bound.isOneTimeDoor = true;
        InteractiveSwitch other = new GameObject("BoundSwitch", typeof(BoxCollider2D)).AddComponent<InteractiveSwitch>();
        other.activeObjects = new ActiveObject[] { bound };
        other.bindSwitches = new InteractiveSwitch[0];
        GameObject fan = new GameObject("WindSwitch");
        BoxCollider2D fanCollider = fan.AddComponent<BoxCollider2D>();
        InteractiveWindSwitch windSwitch = fan.AddComponent<InteractiveWindSwitch>();
        windSwitch.interactiveLayer = 1 << Layers.PlayerWeapon;
        windSwitch.activeObjects = new ActiveObject[0];
        windSwitch.bindSwitches = new[] { other };
        windSwitch.windAnim = new GameObject("Wind", typeof(Animator)).GetComponent<Animator>();
        Engine.RunFrames(1);
        Pad.Tap(InputActionID.Attack);
        Object.FindObjectOfType<Projectile>().SendMessage("OnTriggerEnter2D", fanCollider);
        Engine.RunFrames(60);
        Assert.Equal(new Vector3(-12, 3, 0), bound.transform.position);
        Assert.True(fanCollider.enabled);
        Assert.False(windSwitch.windAnim.GetBool("Active"));
    }

    [Fact]
    public void OneTimeDoorOpensOnItsLastSwitchAndKeepsTheSwitchesDown() {
        LevelScene.Play();
        ActiveDoorControl gate = Door("Gate", new Vector3(-8, 0, 0));
        gate.focusCamera = false;
        gate.switchNumber = 2;
        gate.isOneTimeDoor = true;
        WeightActiveSwitch a = Plate("PlateA", new Vector3(20, 0, 0), Layers.Building, gate);
        WeightActiveSwitch b = Plate("PlateB", new Vector3(30, 0, 0), Layers.Building, gate);
        Collider2D crateA = Crate(a.transform.position), crateB = Crate(b.transform.position);
        Engine.RunFrames(1);

        a.SendMessage("OnTriggerEnter2D", crateA);
        Engine.RunFrames(60);
        Assert.Equal(new Vector3(-8, 0, 0), gate.transform.position);
        b.SendMessage("OnTriggerEnter2D", crateB);
        Engine.RunFrames(60);
        Assert.Equal(new Vector3(-8, 3, 0), gate.transform.position);

        crateA.transform.position = new Vector3(0, 20, 0);
        a.SendMessage("OnTriggerExit2D", crateA);
        Engine.RunFrames(60);
        Assert.True(a.isBeenTriggered);
        Assert.False(a.enabled);
        Assert.Equal(new Vector3(-8, 3, 0), gate.transform.position);
    }

    // A heavy boulder in the path stops an opening door; once it has gone the door opens the rest of the way.
    [Fact]
    public void ADoorStoppedByABoulderOpensOnWhenTheBoulderLeaves() {
        LevelScene.Play();
        ActiveDoorControl gate = Door("Gate", new Vector3(-8, 0, 0));
        gate.focusCamera = false;
        DoorCollideCheck check = Child("Check", gate.transform).AddComponent<DoorCollideCheck>();
        check.checkLayer = 1 << Layers.Building;
        Collider2D boulder = Crate(new Vector3(-8, 4, 0));
        boulder.gameObject.AddComponent<Rigidbody2D>().mass = 200;
        CrateOnPlate(gate);
        Engine.RunFrames(10);
        check.SendMessage("OnCollisionEnter2D", new Collision2D(boulder, gate.GetComponent<Collider2D>(),
            new ContactPoint2D(new Vector2(-8, 3), Vector2.down, boulder, gate.GetComponent<Collider2D>())));
        Engine.RunFrames(60);
        Assert.True(gate.transform.position.y < 3);
        check.SendMessage("OnCollisionExit2D", new Collision2D(boulder, gate.GetComponent<Collider2D>()));   // an exit has no contacts
        Engine.RunFrames(60);
        Assert.Equal(new Vector3(-8, 3, 0), gate.transform.position);
    }

    // A turn-based wind machine, on at the start, goes off at one press of its plate and on again at the next.
    [Fact]
    public void TurnBasedWindMachineTurnsOnAndOffAtEachPressOfItsPlate() {
        LevelScene.Play();
        GameObject go = new GameObject("WindMachine");
        go.SetActive(false);
        WindField field = Child("WindField", go.transform, typeof(BoxCollider2D)).AddComponent<WindField>();
        field.fieldStart = new GameObject("Start").transform;
        field.fieldEnd = new GameObject("End").transform;
        field.blockingTags = new List<string>();
        ActiveWindMachine machine = go.AddComponent<ActiveWindMachine>();
        machine.windfield = field;
        machine.machineType = MachineTypes.SWITCH_TURNBASED;
        go.SetActive(true);
        WeightActiveSwitch plate = Plate("Plate", new Vector3(20, 0, 0), Layers.Building, machine);
        Collider2D crate = Crate(plate.transform.position);
        Engine.RunFrames(1);
        foreach (bool on in new[] { false, true, false }) {
            crate.transform.position = plate.transform.position;
            plate.SendMessage("OnTriggerEnter2D", crate);
            Engine.RunFrames(30);
            Assert.Equal(on, field.fieldTrigger.enabled);
            crate.transform.position = new Vector3(0, 20, 0);
            plate.SendMessage("OnTriggerExit2D", crate);
            Engine.RunFrames(30);
        }
    }

    [Fact]
    public void AOneTimeSwitchLeavesItsVanishedPlatformPassable() {
        LevelScene.Play();
        GameObject go = new GameObject("VanishPlatform", typeof(Animator));
        VanishPlatform platform = go.AddComponent<VanishPlatform>();
        platform.vanishCollider = go.AddComponent<BoxCollider2D>();
        platform.machineType = MachineTypes.SWITCH_ONETIME;
        CrateOnPlate(platform);
        Engine.RunFrames(30);
        go.SendMessage("TurnOffPlatform", SendMessageOptions.DontRequireReceiver);   // the vanish animation's end
        Assert.False(platform.vanishCollider.enabled);
    }

    [Fact]
    public void PressureSwitchSendsItsPlatformToTheNextPointWhereItStays() {
        LevelScene.Play();
        GameObject platform = new GameObject("Platform");
        platform.SetActive(false);
        MovingPlatform moving = platform.AddComponent<MovingPlatform>();
        moving.movingPoints = new[] { Child("Bottom", null).transform, Child("Top", null).transform };
        moving.movingPoints[1].position = new Vector3(0, 6, 0);
        moving.movingSpeed = 6f;
        moving.isRotate = false;
        moving.machineType = MachineTypes.SWITCH_BASE;
        platform.SetActive(true);
        CrateOnPlate(moving);
        Engine.RunFrames(150);
        Assert.Equal(new Vector3(0, 6, 0), platform.transform.position);   // up, and not back down
    }

    // A mushroom bounces what lands on it up, and what hits its side away, by the contact's place.
    [Theory]
    [InlineData(0f, 0.5f, 0f, 20f)]      // on the cap
    [InlineData(-1f, 0f, -10f, 0f)]      // against its left side
    [InlineData(0f, -0.5f, 0f, -20f)]    // from below
    public void MushroomBouncesTheHeroAwayFromWhereItHit(float x, float y, float vx, float vy) {
        LevelScene.Play();
        GameObject go = new GameObject("Mushroom");
        go.transform.position = new Vector3(5, 0, 0);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(2, 1);
        MushroomBounce mushroom = go.AddComponent<MushroomBounce>();
        mushroom.mushroom = Child("Cap", go.transform).transform;
        mushroom.bounceCollider = box;
        mushroom.bounceLayer = 1 << Layers.Player;
        Engine.RunFrames(1);
        Hero hero = HeroManager.S.heroes[0];
        hero.rigidBody2D.velocity = Vector2.zero;
        Vector2 contact = new Vector2(5 + x, y);
        go.SendMessage("OnCollisionEnter2D", new Collision2D(HeroCollider(), box, new ContactPoint2D(contact, Vector2.up, HeroCollider(), box)));
        Assert.Equal(new Vector2(vx, vy), hero.rigidBody2D.velocity);
    }

    /// <summary>A wind field blowing right from x 0 to 20, cut short by objects with the given tags.</summary>
    static WindField WindBlowingRight(params string[] blockingTags) {
        GameObject windGO = new GameObject("WindField");
        BoxCollider2D area = windGO.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        area.offset = new Vector2(10, 0);
        area.size = new Vector2(20, 4);
        WindField wind = windGO.AddComponent<WindField>();
        wind.windDirection = Directions.RIGHT;
        wind.fieldStart = Child("Start", windGO.transform).transform;
        wind.fieldEnd = Child("End", windGO.transform).transform;
        wind.blockingTags = new List<string>(blockingTags);
        return wind;
    }

    // A bubble takes the hero in, drifts with a wind field (its speed plus the wind's force there)
    // and lets the hero go when it pops on the ground.
    [Fact]
    public void BubbleCarriesTheHeroWithTheWindAndDropsItWhereItPops() {
        LevelScene.Play();
        Hero hero = HeroManager.S.heroes[0];
        WindField wind = WindBlowingRight();
        wind.maxWindForce = new Vector2(10, 0);
        GameObject go = new GameObject("Bubble", typeof(Rigidbody2D));
        go.SetActive(false);
        go.transform.position = hero.transform.position = new Vector3(5, 1, 0);
        CircleCollider2D body = go.AddComponent<CircleCollider2D>();
        body.isTrigger = true;
        SnowflyBubble bubble = go.AddComponent<SnowflyBubble>();
        bubble.generateAtStart = true;
        bubble.bubbleDirection = Directions.UP;
        bubble.CarryObjectLayer = 1 << Layers.Player;
        go.SetActive(true);
        Engine.RunFrames(1);

        go.SendMessage("OnTriggerEnter2D", HeroCollider());
        Assert.Same(go.transform, hero.transform.parent);
        Assert.True(hero.rigidBody2D.isKinematic);
        wind.SendMessage("OnTriggerEnter2D", body);
        Engine.RunFrames(2);
        Assert.Equal(new Vector2(7.5f + 2.5f, 0), go.GetComponent<Rigidbody2D>().velocity);   // 3/4 of the force at x 5

        GameObject ground = new GameObject("Ground", typeof(BoxCollider2D));
        ground.layer = Layers.Ground;
        go.SendMessage("OnTriggerEnter2D", ground.GetComponent<Collider2D>());
        Assert.Null(hero.transform.parent);
        Assert.False(hero.rigidBody2D.isKinematic);
        Engine.RunFrames(10);
        Assert.True(go == null);
    }

    /// <summary>
    /// A boulder rolled into a wind field cuts the wind short at its face; once the boulder's
    /// collider goes off the wind blows its full length again.
    /// </summary>
    [Fact]
    public void WindCutShortByABoulderBlowsItsFullLengthAgainOnceTheBoulderIsGone() {
        LevelScene.Play();
        WindField wind = WindBlowingRight(Tag.Boulder);
        Collider2D boulder = Crate(new Vector3(12, 0, 0));
        boulder.tag = Tag.Boulder;
        Engine.RunFrames(1);
        Assert.Equal(20f, wind.fieldEnd.position.x);

        wind.SendMessage("OnTriggerEnter2D", boulder);
        Engine.RunFrames(2);
        Assert.Equal(11.5f, wind.fieldEnd.position.x);     // the boulder's near face
        boulder.enabled = false;
        Engine.RunFrames(2);
        Assert.Equal(20f, wind.fieldEnd.position.x);
    }

    // A patrolling kobo walks on and turns round where its front probe finds no more ground.
    [Theory]
    [InlineData(0f, Directions.LEFT)]
    [InlineData(-4.8f, Directions.RIGHT)]     // at the strip's left end
    public void PatrollingKoboTurnsAtTheEdge(float x, Directions after) {
        LevelScene.Play();
        GameObject ground = new GameObject("Ground");
        ground.layer = Layers.Ground;
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider2D>().size = new Vector2(10, 1);   // x -5..5, top at 0
        GameObject go = new GameObject("Kobo", typeof(Rigidbody2D), typeof(Animator));
        go.SetActive(false);
        go.transform.position = new Vector3(x, 0.5f, 0);
        Transform check = Child("GroundCheck", go.transform).transform;
        check.localPosition = new Vector3(0, -0.4f, 0);
        Child("GroundRightCheck", check).transform.localPosition = new Vector3(0.6f, 0, 0);   // ahead of a right-facing kobo
        KoboNormal kobo = go.AddComponent<KoboNormal>();
        kobo.whatIsGround = 1 << Layers.Ground;
        kobo.isPatrol = true;
        go.SetActive(true);
        Engine.RunFrames(2);
        Assert.True(kobo.grounded);
        Assert.Equal(after, kobo.direction);
        Assert.Equal((int)after, (int)Mathf.Sign(go.transform.localScale.x));
        Assert.Equal(kobo.speedH * (int)after, go.GetComponent<Rigidbody2D>().velocity.x);
    }
    // Build is the trigger button: held at a lever it drives the lever's platform (the item menu stays
    // shut), and an edge arrow from HeroManager's prefab points at the platform until it is let go.
    [Fact]
    public void HoldingBuildAtALeverMovesItsPlatformWithAnEdgeArrowOnIt() {
        HeroWorld.Play(false);
        Hero clu = HeroWorld.Clu;
        GameObject platform = new GameObject("Platform");
        platform.SetActive(false);
        MovingPlatform moving = platform.AddComponent<MovingPlatform>();
        moving.movingPoints = new[] { Child("Bottom", null).transform, Child("Top", null).transform };
        moving.movingPoints[0].position = new Vector3(20, 0, 0);
        moving.movingPoints[1].position = new Vector3(20, 6, 0);
        moving.movingSpeed = 2f;
        moving.isRotate = false;
        platform.SetActive(true);
        GameObject lever = new GameObject("Lever", typeof(BoxCollider2D));
        lever.tag = "HeroTrigger";
        lever.GetComponent<BoxCollider2D>().isTrigger = true;
        lever.transform.position = clu.transform.position;
        lever.AddComponent<TriggeredLeverLerp>().activeItems = new ActiveObject[] { moving };
        Engine.RunFrames(1);
        clu.heroTrigger.SendMessage("OnTriggerEnter2D", lever.GetComponent<Collider2D>());

        Pad.P1.SetButton((int)InputActionID.Build, true);
        Engine.RunFrames(60);
        Assert.Equal(PlayerStatus.MOVING, clu.heroStatus);
        Assert.Equal(2f, platform.transform.position.y, 1);
        OffscreenIndicator arrow = Object.FindObjectOfType<OffscreenIndicator>();
        Assert.Equal(HeroManager.S.offscreenIndicatorPrefab.name, arrow.name);
        Pad.P1.SetButton((int)InputActionID.Build, false);
        Engine.RunFrames(30);
        Assert.False(arrow.gameObject.activeSelf);              // back in the pool
        Assert.Equal(2f, platform.transform.position.y, 1);    // held where it was let go
    }
}
