using System;
using System.Linq;
using UnityEngine;
using UnityEngine.WiiU;
using Xunit;

// The level's hazards and level objects, built as a level scene holds them (SCENES.md §2.6), met by the player walking,
// jumping and shooting through the GamePad; and each one back in its start state after the level's reset.
[Collection("game")]
public class HazardTests
{
    static Transform Player { get { return LevelManagerScript.player.transform; } }

    // A level object: a box with a solid or trigger collider, a renderer, an AudioSource, a tag, and its script.
    static T Thing<T>(string name, Vector3 position, Vector3 scale, bool trigger = false, string tag = null) where T : Component
    {
        var box = Scenes.Box(name, position, scale);
        box.GetComponent<Collider>().isTrigger = trigger;
        if (tag != null) box.tag = tag;
        box.AddComponent<AudioSource>();
        return box.AddComponent<T>();
    }

    // Holds the left stick (and ZL, to jump) until `done`, at most `max` frames; then lets go.
    static void Walk(float x, float y, Func<bool> done, int max = 120, bool jump = false)
    {
        Program.lStick = new Vector2(x, y);
        Program.held = jump ? GamePadButton.ZL : 0;
        // The finally releases the stick and ZL even when the wait fails, so the next step never
        // starts with input held.
        try { Until(done, max); }
        finally
        {
            Program.lStick = Vector2.zero;
            Program.held = 0;
        }
    }

    static void Until(Func<bool> done, int max)
    {
        // Checks before each frame, so a condition already true costs no frames. The assert
        // re-checks after the last of `max` frames.
        for (int frames = 0; !done() && frames < max; frames++) Program.Frames(1);
        Assert.True(done(), "waited " + max + " frames; the player is at " + At(Player.position));
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + At(expected) + ", at " + At(actual));
    }

    /// <summary>
    /// The layout's start position, where every restart puts the player.
    /// </summary>
    static void AtStart() { Near(new Vector3(0, 1, 0), Player.position); }

    static string At(Vector3 v) { return string.Format("({0:F3}, {1:F3}, {2:F3})", v.x, v.y, v.z); }

    [Fact]
    public void Red_acid_and_a_charged_trip_wire_kill_the_player_a_green_bush_is_defeated_and_the_death_restores_them()
    {
        RedAcidScript acid = null;
        GreenBushScript bush = null;
        TripWireThing wire = null;
        Boot.ToLevel("twotier", "city", () =>
        {
            // Acid to the right (x = 3), bush to the left (x = -3), trip wire behind (z = -3), so
            // each is met by walking one way.
            acid = Thing<RedAcidScript>("RedAcid", new Vector3(3, 0.5f, 0), Vector3.one, false, "acid");
            acid.gameObject.AddComponent<Rigidbody>();
            bush = Thing<GreenBushScript>("GreenBush", new Vector3(-3, 1, 0), new Vector3(1, 2, 1), true, "enemy");
            wire = Thing<TripWireThing>("TripWire", new Vector3(0, 1, -3), new Vector3(4, 2, 0.5f), true, "resettable");
            wire.gameObject.AddComponent<ParticleEmitter>().emit = true;
            Scenes.Obj("redHead", wire.transform);
            Scenes.Obj("yellowHead", wire.transform);
            Scenes.Obj<MeshRenderer>("redSphere", wire.transform).transform.localScale = new Vector3(0.5f, 1, 2);
        });
        // The bush, tagged "enemy", and the layout's DudeGuy.
        Assert.Equal(2, LevelManagerScript.numEnemies);
        var redHead = wire.transform.Find("redHead").gameObject;
        var yellowHead = wire.transform.Find("yellowHead").gameObject;
        var sphere = wire.transform.Find("redSphere");

        // The bush: walked into, it is defeated and crumples away.
        Walk(-1, 0, () => LevelManagerScript.enemiesDefeated == 1);
        Program.Frames(20);
        Assert.Equal(Vector3.zero, bush.transform.localScale);

        // The acid: walked into, it swallows the player; the restart brings the bush back and leaves the acid whole.
        int attempts = Boot.Attempts;
        // Preset to another cause, so the wait ends only on an acid death.
        LevelManagerScript.causeOfDeath = CauseOfDeath.codKey;
        Walk(1, 0, () => LevelManagerScript.causeOfDeath == CauseOfDeath.codAcid);
        Assert.Equal(attempts + 1, Boot.Attempts);
        AtStart();
        Program.Frames(20);
        Assert.Equal(0, LevelManagerScript.enemiesDefeated);
        Assert.Equal(new Vector3(1, 2, 1), bush.transform.localScale);
        Assert.Equal(Vector3.one, acid.transform.localScale);
        Assert.True(acid.GetComponent<Collider>().enabled);
        Walk(-1, 0, () => LevelManagerScript.enemiesDefeated == 1);

        // The trip wire: crossed, it charges; charged, it kills the player who touches it again.
        Program.Command("x");
        AtStart();
        // The wire spans z -3.25 to -2.75, so z < -4.5 is past it.
        Walk(0, -1, () => Player.position.z < -4.5f);
        Assert.True(yellowHead.activeSelf && !redHead.activeSelf);
        Assert.Equal(GameState.gsPlaying, LevelManagerScript.gameState);
        // After 130 more frames the wire is charged: the red head shows, and the sphere keeps its
        // built scale.
        Program.Frames(130);
        Assert.True(redHead.activeSelf);
        Assert.Equal(new Vector3(0.5f, 1, 2), sphere.localScale);
        Walk(0, 1, () => LevelManagerScript.causeOfDeath == CauseOfDeath.codTransAcid);
        AtStart();
        // The death resets the wire: both heads off and the sphere shrunk to zero.
        Assert.True(!yellowHead.activeSelf && !redHead.activeSelf);
        Assert.Equal(Vector3.zero, sphere.localScale);
        Walk(0, -1, () => Player.position.z < -4.5f);
        Assert.True(yellowHead.activeSelf && !redHead.activeSelf);

        // Moving red acid: once it sees the player it runs at them (while its fuel lasts) and swallows them; the restart
        // sets it back at its start with a full tank, and it runs again.
        var runner = MovingRedAcid(onSight: true);
        var from = new Vector3(0, 0.5f, -6);
        Program.Frames(30);
        // Moved at least 0.5 towards the player within 30 frames.
        Assert.True(runner.transform.position.z > from.z + 0.5f, "the acid is at " + At(runner.transform.position));
        // Twice, so each restart must give back the start position and a tank that lets it run
        // again. The cause is preset on every run.
        for (int run = 0; run < 2; run++)
        {
            LevelManagerScript.causeOfDeath = CauseOfDeath.codKey;
            Until(() => LevelManagerScript.causeOfDeath == CauseOfDeath.codAcid, 120);
            AtStart();
            Near(from, runner.transform.position);
        }

        // One set off by its trigger zone (a child trigger around it, whose messages reach the acid's Rigidbody object)
        // waits while the player stands outside the zone, and runs at them once they walk in.
        runner = MovingRedAcid(onSight: false);
        Program.Frames(30);
        // The zone, scaled 6, spans z -9 to -3; the player at z = 0 stands outside it. At z = -2.6
        // the player's front, half a unit ahead, reaches -3.1, just inside.
        Near(from, runner.transform.position);
        LevelManagerScript.causeOfDeath = CauseOfDeath.codKey;
        Walk(0, -1, () => Player.position.z < -2.6f);
        Until(() => LevelManagerScript.causeOfDeath == CauseOfDeath.codAcid, 120);
        AtStart();
        Near(from, runner.transform.position);
    }

    // A MovingRedAcid behind the player at (0, 0.5, -6) that runs on sight, or else on entering its 6-unit trigger zone.
    static MovingRedAcidScript MovingRedAcid(bool onSight)
    {
        MovingRedAcidScript runner = null;
        Boot.ToLevel("twotier", "city", () =>
        {
            var blob = Scenes.Obj("MovingRedAcid", null, 0, 0.5f, -6);
            blob.tag = "acid";
            foreach (var type in new[] { typeof(CharacterController), typeof(Rigidbody), typeof(Renderer), typeof(AudioSource), typeof(RedAcidScript) })
                blob.AddComponent(type);
            runner = blob.AddComponent<MovingRedAcidScript>();
            runner.velocity = new Vector3(6, 0, 6);
            runner.tankSize = 1.5f;
            runner.onSight = onSight;
            runner.onTrigger = !onSight;
            // An on-sight runner gets no zone.
            if (onSight) return;
            var zone = Scenes.Obj<Collider>("Zone", blob.transform);
            zone.isTrigger = true;
            zone.transform.localScale = new Vector3(6, 6, 6);
        });
        return runner;
    }

    [Fact]
    public void Icicles_break_a_blue_floor_freezes_the_player_a_jump_pad_throws_them_and_a_portal_sends_them_and_shots_on()
    {
        IcicleScript icicle = null;
        FreezingScript blue = null;
        PortalScript portal = null, exit = null;
        Boot.ToLevel("twotier", "city", () =>
        {
            icicle = Thing<IcicleScript>("Icicle", new Vector3(3, 1, 0), new Vector3(1, 2, 1), false, "resettable");
            // Spans x -5 to -1.5 with its top at y = 0.5, so a player landing on it rests at y =
            // 1.5.
            blue = Thing<FreezingScript>("BlueFloor", new Vector3(-3.25f, 0.25f, 0), new Vector3(3.5f, 0.5f, 2), false, "bluefloor");
            // Five icicles spaced 0.2 apart in local x, from -0.4 to 0.4.
            for (int i = 0; i < 5; i++) Scenes.Obj<Renderer>("" + i, blue.transform, i * 0.2f - 0.4f, 1, 0).transform.localScale = new Vector3(0.1f, 1, 0.2f);
            Thing<JumpPadScript>("JumpPad", new Vector3(0, 0.25f, -3), new Vector3(2, 0.5f, 1), true).strength = 8;
            portal = Thing<PortalScript>("Portal", new Vector3(0, 1, 4), new Vector3(1, 2, 0.2f), true, "resettable");
            exit = Thing<PortalScript>("PortalExit", new Vector3(-3, 1, -7), new Vector3(1, 2, 0.2f), true, "resettable");
            foreach (var p in new[] { portal, exit })
            {
                p.gameObject.AddComponent<ParticleEmitter>();
                p.chewSounds = new[] { new AudioClip() };
                p.playerTPSound = new AudioClip();
            }
            portal.linkPortal = exit;
            exit.linkPortal = portal;
        });
        var motor = Player.GetComponent<CharacterMotor>();
        var icicles = Enumerable.Range(0, 5).Select(i => blue.transform.Find("" + i)).ToArray();
        var iciclesAtStart = icicles.Select(t => t.position).ToArray();
        Assert.All(icicles, t => Assert.Equal(Vector3.zero, t.localScale));

        // An icicle walked into breaks, and the player walks on through it; the restart puts it back.
        Walk(1, 0, () => Player.position.x > 3.5f);
        Assert.False(icicle.GetComponent<Collider>().enabled || icicle.GetComponent<Renderer>().enabled);
        Program.Command("x");
        AtStart();
        Assert.True(icicle.GetComponent<Collider>().enabled && icicle.GetComponent<Renderer>().enabled);
        // The icicle spans x 2.5 to 3.5. Stopping at 1.9 leaves the player's edge at about 2.4,
        // just short of it, so it stays whole.
        Walk(1, 0, () => Player.position.x > 1.9f);
        Assert.True(icicle.GetComponent<Collider>().enabled);

        // A blue floor jumped onto freezes the player there for a moment while icicles grow; the restart clears them.
        Program.Command("x");
        // A jump first, since the floor's top stands above the ground the player walks on.
        Walk(-1, 0, () => Player.position.y > 1.6f, 30, jump: true);
        Walk(-1, 0, () => Player.position.x < -2.5f);
        Until(() => motor.IsGrounded(), 60);
        Assert.Equal(1.5f, Player.position.y, 2);
        float landed = Player.position.x;
        // Holds the stick right for exactly 30 frames; the frozen player must not move right.
        Walk(1, 0, () => { Program.Frames(30); return true; });
        Assert.True(Player.position.x <= landed, "the frozen player moved to " + At(Player.position));
        Assert.All(icicles, t => Assert.True(t.localScale.y > 0.9f));
        // Once the freeze ends, the same push moves the player on within 60 frames.
        Walk(1, 0, () => Player.position.x > landed + 1, 60);
        Program.Command("x");
        AtStart();
        Program.Frames(5);
        Assert.All(icicles, t => Assert.Equal(Vector3.zero, t.localScale));
        // The restart shrinks the icicles and also puts them back where they began.
        Assert.Equal(iciclesAtStart, icicles.Select(t => t.position).ToArray());

        // A jump pad throws the player up and over it.
        Walk(0, -1, () => Player.position.y > 2.4f, 60);
        Walk(0, -1, () => motor.IsGrounded(), 120);
        Assert.True(Player.position.z < -4f, "the player landed at " + At(Player.position));

        // A portal walked into sends the player to the other portal, and both shrink away; the restart brings them back.
        Program.Command("x");
        // Read before the portals shrink, to compare after the restart.
        var size = portal.transform.localScale;
        Walk(0, 1, () => Vector3.Distance(Player.position, exit.transform.position) < 0.5f, 60);
        Program.Frames(40);
        Assert.Equal(Vector3.zero, portal.transform.localScale);
        Assert.Equal(Vector3.zero, exit.transform.localScale);
        Program.Command("x");
        Assert.Equal(size, portal.transform.localScale);
        Assert.Equal(size, exit.transform.localScale);

        // A shot through the portal comes out of the other one and so misses the DudeGuy behind it.
        var dude = GameObject.Find("DudeGuy").GetComponent<DudeGuyScript>();
        // Fired straight ahead into the portal at z = 4. It comes out at the exit (-3, 1, -7):
        // behind the start at z < 0 and within x -3.5 to -2.5. The DudeGuy stays alive (state 1),
        // and a shot leaves the portal whole.
        Program.Command("zr");
        var shot = LevelManagerScript.bullets.Single(b => b.gameObject.activeSelf);
        Until(() => shot.transform.position.z < 0, 30);
        Assert.InRange(shot.transform.position.x, -3.5f, -2.5f);
        Program.Frames(40);
        Assert.Equal(1, dude.state);
        Assert.Equal(size, portal.transform.localScale);

        // A player who slides on off a blue floor level with the ground, still frozen, thaws when the freeze ends, with no error.
        Boot.ToLevel("twotier", "city", () =>
        {
            // Its top at y = 0 is level with the ground, and it is only 0.2 wide at x = -2.5, so
            // the player slides off while still frozen.
            blue = Thing<FreezingScript>("BlueFloor", new Vector3(-2.5f, -0.25f, 0), new Vector3(0.2f, 0.5f, 2), false, "bluefloor");
            for (int i = 0; i < 5; i++) Scenes.Obj<Renderer>("" + i, blue.transform);
        });
        var errors = new System.Collections.Generic.List<string>();
        // Only exceptions are collected; the thaw must raise none.
        Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
        Application.logMessageReceived += log;
        Walk(-1, 0, () => Player.position.x < -1.95f);
        Program.Frames(70);
        Application.logMessageReceived -= log;
        Assert.True(Player.position.x < -3.1f, "the player stopped at " + At(Player.position));
        Assert.Empty(errors);
    }

    [Fact]
    public void A_level_door_loads_its_level_the_last_door_ends_the_game_in_the_credits_and_the_ritual_reveals_its_secret()
    {
        // JumpToLevel: walked into, it loads its level.
        Boot.ToLevel("twotier", "city", () => Thing<JumpToLevel>("Door", new Vector3(0, 1, 3), new Vector3(2, 2, 1), true).levelName = "corridors");
        Walk(0, 1, () => Application.loadedLevelName == "corridors", 60);
        // Two frames for the loaded level to start playing.
        Program.Frames(2);
        Assert.Equal(GameState.gsPlaying, LevelManagerScript.gameState);

        // MiscScript: one with musicOff fades the music out; one with endGame ends the level (stored, as every enemy is
        // down) and the credits play on to the main menu.
        UserProgressData.SetLevelDataForLevel("tolovelyplanet", 0);
        Boot.ToLevel("tolovelyplanet", "mountains", () =>
        {
            Thing<MiscScript>("Hush", new Vector3(0, 1, 2), new Vector3(2, 2, 1), true).musicOff = true;
            Thing<MiscScript>("LastDoor", new Vector3(0, 1, 6), new Vector3(2, 2, 1), true).endGame = true;
        });
        var music = GameManagerScript.gameMusic.GetComponent<AudioSource>();
        Assert.True(music.volume > 0.1f);
        // Shoots the level's one enemy, so the end-game door stores the result.
        Program.Command("zr");
        Until(() => LevelManagerScript.enemiesDefeated == 1, 60);
        Walk(0, 1, () => Player.position.z > 2.5f);
        // 200 frames for the fade to reach silence.
        Program.Frames(200);
        Assert.Equal(0f, music.volume, 2);
        Walk(0, 1, () => Application.loadedLevelName == "credits", 60);
        Assert.Equal(GameState.gsFinished, LevelManagerScript.gameState);
        // Only bit 1 is checked; the other bits depend on shots and time.
        Assert.Equal(1, GameManagerScript.getDataForLevel("tolovelyplanet") & 1);
        Until(() => Application.loadedLevelName == "mainmenu", 400);

        // RitualScript: standing in it, looking its way for half a minute reveals what it hides and unlocks the RITUAL
        // secret; the restart hides it again.
        Boot.OnAFreshSave(() =>
        {
            GameObject revealed = null, hidden = null;
            Boot.ToLevel("twotier", "city", () =>
            {
                var ritual = Thing<RitualScript>("Ritual", new Vector3(-3, 1, 3), new Vector3(2, 2, 2), true, "resettable");
                ritual.revalables = new[] { revealed = Scenes.Box("Shrine", new Vector3(-3, 0.5f, 6), Vector3.one) };
                ritual.hides = new[] { hidden = Scenes.Box("Rubble", new Vector3(-3, 0.5f, 7), Vector3.one) };
            });
            Assert.True(!revealed.activeSelf && hidden.activeSelf);
            Walk(-1, 1, () => Player.position.x < -2.5f);
            var look = new Vector3(0.3f, 0.2f, 0.9f).normalized;
            var camera = Camera.main.transform;
            // The right stick turns the camera towards `look`. The finally releases it even if the
            // turn times out.
            Program.rStick = new Vector2(0.3f, 0);
            try { Until(() => Vector3.Angle(camera.forward, look) < 15, 60); }
            finally { Program.rStick = Vector2.zero; }
            // At 60 frames a second, 29 seconds of looking reveal nothing; the 30th second does.
            Program.Frames(60 * 29);
            Assert.True(!revealed.activeSelf && hidden.activeSelf);
            Program.Frames(60);
            Assert.True(revealed.activeSelf && !hidden.activeSelf);
            Assert.True(UserProgressData.GetSecretUnlocked("RITUAL"));
            Program.Command("x");
            Assert.True(!revealed.activeSelf && hidden.activeSelf);
        });
    }
}
