using UnityEngine;
using UnityEngine.WiiU;
using Xunit;

// The enemies that watch the player, each built as a level scene holds it (SCENES.md §2.6), played until it reaches its end.
// The level layout (host/Scenes.Level.cs): the Player at (0, 1, 0) looking down +z, a DudeGuy at (0.3, 1.5, 10) in the line of fire.
[Collection("game")]
public class EnemyTests
{
    // A unit box with a Collider, a Renderer and an AudioSource, carrying the enemy's script.
    static T Dude<T>(string name, Vector3 position, string tag) where T : Component
    {
        var box = Scenes.Box(name, position, Vector3.one);
        box.tag = tag;
        box.AddComponent<AudioSource>();
        return box.AddComponent<T>();
    }

    // The enemy's auto-aim target: a child tagged "aimable".
    static AimableScript Aimable(Component owner)
    {
        var aimable = Scenes.Obj<AimableScript>("aimable", owner.transform);
        aimable.tag = "aimable";
        return aimable;
    }

    [Fact]
    public void A_shot_DudeGuy_shrinks_away_and_a_shot_GoodDude_restarts_the_level_for_friendly_fire_bringing_the_DudeGuy_back()
    {
        GoodDudeScript good = null;
        Boot.ToLevel("twotier", "city", () =>
        {
            // Same x and y as the DudeGuy but 4 units further on, so a shot that passes the
            // DudeGuy's place reaches the GoodDude.
            good = Dude<GoodDudeScript>("GoodDude", new Vector3(0.3f, 1.5f, 14), "resettable");
            good.hurtSound = new AudioClip();
        });
        var dude = GameObject.Find("DudeGuy").GetComponent<DudeGuyScript>();
        // Read before any shot, so each restart shows as exactly one more.
        int attempts = Boot.Attempts;

        Program.Command("a");
        Program.Frames(60);
        Assert.Equal(Vector3.zero, dude.transform.localScale);
        Assert.Equal(1, LevelManagerScript.enemiesDefeated);

        // The next shot flies through where the DudeGuy stood and hits the GoodDude behind it: the level restarts.
        Program.Command("a");
        Program.Frames(60);
        Assert.Equal(attempts + 1, Boot.Attempts);
        Assert.Equal(CauseOfDeath.codFF, LevelManagerScript.causeOfDeath);
        Assert.Equal(GameState.gsPlaying, LevelManagerScript.gameState);
        Assert.Equal(Vector3.one, good.transform.localScale);

        // The restart brings the DudeGuy back, to be shot again.
        Assert.Equal(Vector3.one, dude.transform.localScale);
        Assert.True(dude.GetComponent<Collider>().enabled && dude.aimable.isalive && dude.state == 1);
        Assert.Equal(0, LevelManagerScript.enemiesDefeated);
        // The GoodDude is whole again too, so the level plays on.
        Program.Frames(60);
        Assert.Equal(attempts + 1, Boot.Attempts);
    }

    [Fact]
    public void A_NinjaDude_that_sees_the_player_stares_at_them_then_vanishes_and_one_behind_a_wall_stays()
    {
        NinjaDudeScript seeing = null, hidden = null;
        Boot.ToLevel("twotier", "city", () =>
        {
            // Mirror positions. The wall spans x 1.9 to 2.1 and z 1 to 7. From the hidden ninja at
            // (3, 1.5, 6) to the player near x = 0, the line crosses x = 2 a third of the way
            // along, at z = 4, inside the wall.
            seeing = Scenes.Obj<NinjaDudeScript>("NinjaDude", null, -3, 1.5f, 6);
            hidden = Scenes.Obj<NinjaDudeScript>("NinjaDude", null, 3, 1.5f, 6);
            Scenes.Box("Wall", new Vector3(2, 1.5f, 4), new Vector3(0.2f, 3, 6));
            foreach (var ninja in new[] { seeing, hidden })
            {
                ninja.tag = "resettable";
                ninja.aimable = Aimable(ninja);
            }
        });
        // Taken before any frame; the player never moves here, so it stays the direction the
        // seeing ninja must turn to.
        var toHead = (GameObject.Find("Head").transform.position - seeing.transform.position).normalized;

        Program.Frames(60);
        Assert.True(seeing.aimable.isalive);
        float halfway = Vector3.Dot(seeing.transform.forward, toHead);
        // Mid-turn: at least 0.05 nearer the head than its starting +z facing, but not yet facing
        // it.
        Assert.InRange(halfway, Vector3.Dot(Vector3.forward, toHead) + 0.05f, 0.99f);

        Program.Frames(100);
        // A dot above 0.999 is within about 2.6 degrees of the head.
        Assert.True(Vector3.Dot(seeing.transform.forward, toHead) > 0.999f);
        Assert.False(seeing.aimable.isalive);
        Assert.Equal(Vector3.zero, seeing.transform.localScale);
        Assert.True(hidden.aimable.isalive);
        Assert.Equal(Vector3.one, hidden.transform.localScale);
        // Exact equality: the hidden ninja has not turned at all.
        Assert.True(hidden.transform.forward == Vector3.forward);
    }

    [Fact]
    public void A_ForestDude_is_defeated_when_the_player_jumps_onto_it_not_when_walking_into_it()
    {
        ForestDudeScript forest = null;
        Boot.ToLevel("twotier", "city", () =>
        {
            // Half sunk in the ground (top at y = 0.5), low enough to jump onto.
            forest = Dude<ForestDudeScript>("ForestDude", new Vector3(0, 0, 2.5f), "enemy");
            forest.hurtSounds = new[] { new AudioClip() };
        });
        // The ForestDude, tagged "enemy", and the layout's DudeGuy.
        Assert.Equal(2, LevelManagerScript.numEnemies);

        // Full stick for 30 frames walks straight into it; no defeat may follow.
        Program.lStick = new Vector2(0, 1);
        Program.Frames(30);
        Program.lStick = Vector2.zero;
        Assert.Equal(0, LevelManagerScript.enemiesDefeated);

        // Stop, then jump forward gently enough to come down on it.
        Program.Frames(20);
        // Stick at 0.35 with ZL held 5 frames makes a short forward jump that lands on the box top
        // at y = 0.5.
        Program.lStick = new Vector2(0, 0.35f);
        Program.held = GamePadButton.ZL;
        Program.Frames(5);
        Program.held = 0;
        Program.Frames(30);
        Program.lStick = Vector2.zero;
        Assert.Equal(1, LevelManagerScript.enemiesDefeated);
        // Defeated, its collider becomes a trigger, so it no longer blocks.
        Assert.True(forest.GetComponent<Collider>().isTrigger);
        Program.Frames(20);
        Assert.Equal(Vector3.zero, forest.transform.localScale);
    }

    [Fact]
    public void An_undefeated_DudeGuy_stops_the_player_walking_into_it()
    {
        Boot.ToLevel("twotier", "city");
        var player = LevelManagerScript.player.transform;
        Program.lStick = new Vector2(0, 1);
        Program.Frames(240);
        Program.lStick = Vector2.zero;
        // The DudeGuy's box begins at z = 9.5, a little nearer as it turns to the player; the player's is 1 deep.
        Assert.InRange(player.position.z, 8.5f, 9.0f);
    }

    [Fact]
    public void A_LaserDude_kills_the_player_when_its_turning_beam_reaches_them()
    {
        Boot.ToLevel("twotier", "city", () =>
        {
            // Four units to the player's side. The beam must turn before it reaches them: alive at
            // 30 frames, dead by 90.
            var laserDude = Dude<LaserDudeScript>("LaserDude", new Vector3(4, 0.5f, 0), "resettable");
            laserDude.omega = -90;
            Scenes.Obj<Renderer>("laser", laserDude.transform);
            Scenes.Obj("ldFeet", laserDude.transform);
        });
        // Preset to another cause, so codKey afterwards can only come from the laser.
        LevelManagerScript.causeOfDeath = CauseOfDeath.codFall;
        int attempts = Boot.Attempts;

        Program.Frames(30);
        Assert.Equal(attempts, Boot.Attempts);
        Program.Frames(60);
        Assert.Equal(attempts + 1, Boot.Attempts);
        Assert.Equal(CauseOfDeath.codKey, LevelManagerScript.causeOfDeath);
    }
}
