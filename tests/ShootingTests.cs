using System;
using System.Linq;
using UnityEngine;
using UnityEngine.WiiU;
using Xunit;

// The gun in the player's hands and the enemies that shoot back, driven through the GamePad and the level's own scripts.
[Collection("game")]
public class ShootingTests
{
    static Transform Gun { get { return LevelManagerScript.gun.transform; } }

    // Holds a GamePad button down for some frames.
    static void Hold(GamePadButton button, int frames)
    {
        Program.held = button;
        Program.Frames(frames);
        Program.held = 0;
        Program.Frames(1);
    }

    // The gun colour after each d-pad press.
    static int[] Colors(params string[] presses)
    {
        // The presses run in order, and the colour is read after each one.
        return presses.Select(p => { Program.Command(p); return UserProgressData.GetGunColor(); }).ToArray();
    }

    [Fact]
    public void ZR_and_A_fire_bought_bullets_L_snaps_onto_the_enemy_and_the_dpad_cycles_the_unlocked_gun_colours()
    {
        Boot.ToLevel("twotier", "city");
        var dude = GameObject.Find("DudeGuy").GetComponent<DudeGuyScript>();
        // Turned 30 degrees away, the shot misses and stays bought.
        LevelManagerScript.player.transform.Rotate(0, 30, 0);
        Program.Command("zr");
        Program.Frames(40);
        Assert.Equal(1, dude.state);
        Assert.Equal(1, LevelManagerScript.bulletsPurchased);
        Assert.Equal(1, LevelManagerScript.bulletsWasted);

        // Holding L turns the player onto the DudeGuy; the shot from A defeats it and is refunded.
        Hold(GamePadButton.L, 15);
        Assert.InRange(Vector3.Angle(Gun.forward, dude.aimable.transform.position - Gun.position), 0f, 1f);
        Program.Command("a");
        Program.Frames(40);
        Assert.Equal(0, dude.state);
        Assert.Equal(2, LevelManagerScript.bulletsPurchased);
        Assert.Equal(1, LevelManagerScript.bulletsWasted);

        // A look on both axes keeps its upward pitch when snapped to its turned transform.
        var look = new GameObject("Look").AddComponent<MouseLook>();
        look.transform.localEulerAngles = new Vector3(-30, 0, 0);
        look.Snap();
        Program.Frames(1);
        // Euler angles read back in 0 to 360, so a pitch of -30 shows as 330.
        Assert.Equal(330f, look.transform.localEulerAngles.x, 1);

        // Down and up go round the colours of the unlocked gun parts (GUNPARTn gives colour n - 1), and the buckle shows it.
        Boot.OnAFreshSave(() =>
        {
            UserProgressData.SetSecretUnlocked("GUNPART3");
            UserProgressData.SetSecretUnlocked("GUNPART5");
            // With GUNPART3 and GUNPART5 unlocked, the colours are 2 and 4 besides 0. Down goes 2,
            // 4, 0, and up from 0 wraps back to 4.
            Assert.Equal(new[] { 2, 4, 0, 4 }, Colors("down", "down", "down", "up"));
            var gun = LevelManagerScript.gun;
            Assert.Equal(gun.buckleMaterials[4].color, gun.buckleFront.GetComponent<Renderer>().material.color);
        });
    }

    /// <summary>
    /// Only active, non-refundable bullets count, so the player's own refundable shots are left
    /// out.
    /// </summary>
    static bool EnemyBulletFlies { get { return LevelManagerScript.bullets.Any(b => b.gameObject.activeSelf && !b.refundable); } }

    // Loads a level with one shooter: an enemy bullet flies, and its hit restarts the level for a bullet. With `walk`, the
    // shooter holds fire while the player stands, and the player then walks forward.
    static void ShootsThePlayer(Action shooter, bool walk = false)
    {
        // The loop stops on a restart or after 300 frames. fired is kept across frames because the
        // bullet is gone once it hits.
        int attempts = Boot.Attempts;
        Boot.ToLevel("twotier", "city", shooter);
        if (walk)
        {
            Program.Frames(60);
            Assert.False(EnemyBulletFlies);
            Program.lStick = new Vector2(0, 1);
        }
        bool fired = false;
        for (int i = 0; i < 300 && Boot.Attempts == attempts; i++)
        {
            Program.Frames(1);
            fired |= EnemyBulletFlies;
        }
        // The stick is centred before the asserts so a failure doesn't leave the player walking.
        Program.lStick = Vector2.zero;
        Assert.True(fired);
        Assert.Equal(attempts + 1, Boot.Attempts);
        Assert.Equal(CauseOfDeath.codBullet, LevelManagerScript.causeOfDeath);
    }

    // A OneShot looking at the player; its box (hidden at Start) is a trigger volume.
    static OneShotScript OneShot(Vector3 position, Vector3 box, float speedMultiplier = 1, float bulletScale = 1)
    {
        var oneShot = Scenes.Obj<OneShotScript>("OneShot", null, position.x, position.y, position.z);
        oneShot.gameObject.AddComponent<Renderer>();
        oneShot.gameObject.AddComponent<Collider>().isTrigger = true;
        oneShot.transform.localScale = box;
        // It aims at the player's head at (0, 1.8, 0).
        oneShot.transform.LookAt(new Vector3(0, 1.8f, 0));
        oneShot.speedMultiplier = speedMultiplier;
        oneShot.bulletScale = bulletScale;
        return oneShot;
    }

    // A slow, large OneShot bullet flies down the line of fire; the player's shot meets it and parries it.
    [Fact]
    public void A_shot_that_meets_an_enemy_bullet_in_flight_parries_it_and_is_refunded()
    {
        // The parry stat is read first so the +1 holds whatever earlier tests recorded.
        int attempts = Boot.Attempts, parries = GameManagerScript.player.GetStat("StatTotalHardParries", 0);
        // A speed of 0.2 and a scale of 10 make a slow, large bullet that the A shot meets within
        // 20 frames.
        Boot.ToLevel("twotier", "city", () => OneShot(new Vector3(0.3f, 1.5f, 8), Vector3.one, 0.2f, 10));
        Program.Frames(20);
        Assert.True(EnemyBulletFlies);
        Program.Command("a");
        Program.Frames(20);
        Assert.Contains(LevelManagerScript.parryTexts, t => t.gameObject.activeSelf);
        Assert.Equal(parries + 1, GameManagerScript.player.GetStat("StatTotalHardParries", 0));
        Assert.Equal(1, LevelManagerScript.bulletsPurchased);
        Assert.Equal(0, LevelManagerScript.bulletsWasted);
        Assert.False(EnemyBulletFlies);
        Assert.Equal(attempts, Boot.Attempts);
    }

    static GameObject DudeTurret(Vector3 position, Transform parent = null)
    {
        var turret = Scenes.Box("DudeTurret", position, Vector3.one);
        turret.transform.parent = parent;
        turret.tag = "enemy";
        turret.AddComponent<AudioSource>();
        turret.AddComponent<DudeTurretScript>().hurtSounds = new[] { new AudioClip() };
        return turret;
    }

    // The player's head is at (0, 1.8, 0), inside the top of the player's box.
    [Fact]
    public void Turrets_one_shots_and_drones_fire_at_the_player_and_a_hit_restarts_the_level()
    {
        ShootsThePlayer(() => DudeTurret(new Vector3(-3, 1.8f, 4)));
        // A TurretScript must see the Head itself: its ray passes through the Player's body, on layer 8.
        ShootsThePlayer(() =>
        {
            var turret = Scenes.Box("Turret", new Vector3(0, 1.8f, 4), Vector3.one);
            Scenes.Obj("AutoGun", turret.transform);
            turret.AddComponent<TurretScript>();
        });
        ShootsThePlayer(() => OneShot(new Vector3(3, 1.8f, 4), Vector3.one));
        // A triggered OneShot fires once the player walks into its box.
        ShootsThePlayer(() => OneShot(new Vector3(0, 1, 4), new Vector3(4, 2, 2)).triggeredOnly = true, walk: true);
        // A drone behind a wall carries its DudeTurret out into sight, flying toward a point beside the player.
        ShootsThePlayer(() =>
        {
            // The wall at z 4 stands between the drone at z 8 and the player, so the turret only
            // sees the player once the drone moves out.
            Scenes.Box("Wall", new Vector3(0, 1.5f, 4), new Vector3(2, 3, 0.5f));
            var drone = Scenes.Obj<DroneScript>("Drone", null, 0, 1.8f, 8);
            drone.displacement = new Vector3(4, 0, 4);
            Scenes.Obj("helicopterRotor", drone.transform, 0, 0.6f, 0);
            DudeTurret(drone.transform.position, drone.transform);
        });
    }
}
