/*
 * Builds the one level layout registered for every level name, the cutscene layout used by the
 * world intros and the credits, and the builders for the named prefabs. Level lays out the floor,
 * the End trigger and one enemy. It then runs the caller's objects, builds the Frontend and
 * finally builds the Player with its camera, gun and overlays. Box and Text are small helpers over
 * Obj<T> that the other methods share. Prefabs hands EngineHost one builder function for each
 * prefab name.
 */
using System;
using UnityEngine;

// The one level layout that serves every level name (../shared/SCENES.md §2.6), the cutscenes of the world intros and the
// credits (§2.4, §2.5), and the prefabs that Resources.Load must find with their components (§3).
public static partial class Scenes
{
    // A floor whose top is y = 0 (x -5..5, z -10..30); the Player (a 1x2x1 box on layer 8) stands at (0, 1, 0) looking down +z, its gun
    // at about (0.3, 1.5, 0.5); one DudeGuy (a unit box) at (0.3, 1.5, 10) in the line of fire; the End at (0, 1, 20).
    // Creation order is Start order: the enemy, the given level objects and the Frontend come before the Player,
    // and FPSInputController last of all.
    public static void Level(Action objects = null)
    {
        // A fixed qualification time of 99 applies to every level that uses this layout.
        Obj<LevelManagerScript>("LevelManager").qualificationTime = 99;
        Box("Floor", new Vector3(0, -0.5f, 10), new Vector3(10, 1, 40));

        // The 2-unit cube centered at y 1 spans y 0..2 and z 19..21, so it stands on the floor.
        var end = Box("End", new Vector3(0, 1, 20), new Vector3(2, 2, 2));
        end.tag = "end";
        // The End is a trigger, so the player enters it instead of being stopped by its box
        // collider.
        end.GetComponent<Collider>().isTrigger = true;
        // A colored child renderer marks the End. The trigger itself is the parent's collider.
        Obj<Renderer>("pillar", end.transform).material.color = new Color(1f, 0.8f, 0.2f, 1f);

        var dude = Box("DudeGuy", new Vector3(0.3f, 1.5f, 10), Vector3.one);
        dude.tag = "enemy";
        dude.AddComponent<AudioSource>();
        // The aimable child exists before DudeGuyScript is added, so the script's reference is set
        // right away.
        var aimable = Obj<AimableScript>("aimable", dude.transform);
        aimable.tag = "aimable";
        dude.AddComponent<DudeGuyScript>().aimable = aimable;

        // Caller objects come after the enemy and before the Frontend and Player, which keeps the
        // documented Start order.
        if (objects != null) objects();
        Frontend();

        var player = Obj("Player", null, 0, 1, 0);
        player.tag = "Player";
        player.layer = 8;
        player.transform.localScale = new Vector3(1, 2, 1);
        player.AddComponent<CharacterController>();
        player.AddComponent<CharacterMotor>();
        player.AddComponent<MouseLook>().axes = RotaionAxes.MouseX;
        // Head and camera positions are local to the Player, whose scale is (1, 2, 1).
        var head = Obj<Collider>("Head", player.transform, 0, 0.4f, 0);
        head.transform.localScale = new Vector3(0.5f, 0.25f, 0.5f);
        var snapCircle = Obj("snapTargetCircle", player.transform).transform;
        var camera = Obj<Camera>("Main Camera", player.transform, 0, 0.4f, 0);
        camera.tag = "MainCamera";
        camera.gameObject.AddComponent<MouseLook>().axes = RotaionAxes.MouseY;
        Gun(camera.transform);
        Obj<ParticleEmitter>("hitmarker", camera.transform, 0, 0, 1);
        // Each overlay is a renderer 0.5 in front of the camera. "loading" gets no script, and
        // both names that end in "AcidationIndicator" get AcidationIndicatorScript.
        foreach (var name in new[] { "whiteness", "ff", "SecretStar", "loading", "AcidationIndicator", "TransAcidationIndicator", "Spikies" })
        {
            var overlay = Obj<Renderer>(name, camera.transform, 0, 0, 0.5f).gameObject;
            if (name == "whiteness") overlay.AddComponent<WhitenessScript>();
            else if (name == "ff" || name == "SecretStar") overlay.AddComponent<FFScript>();
            else if (name.EndsWith("AcidationIndicator")) overlay.AddComponent<AcidationIndicatorScript>();
            else if (name == "Spikies") overlay.AddComponent<SpikiesScript>();
        }
        // snapTargetCircle is assigned right after AddComponent, on the last component the level
        // adds.
        player.AddComponent<FPSInputController>().snapTargetCircle = snapCircle;
    }

    // A box with a solid collider and a renderer.
    public static GameObject Box(string name, Vector3 position, Vector3 scale)
    {
        // A root object at the given position. Its collider stays solid unless the caller later
        // sets isTrigger, as the End does.
        var go = Obj(name, null, position.x, position.y, position.z);
        go.transform.localScale = scale;
        go.AddComponent<Collider>();
        go.AddComponent<Renderer>();
        return go;
    }

    /// <summary>
    /// A TextMesh at (x, y, 0) under the parent. The text defaults to empty.
    /// </summary>
    static TextMesh Text(string name, Transform parent, string text = "", float x = 0, float y = 0)
    {
        var mesh = Obj<TextMesh>(name, parent, x, y, 0);
        mesh.text = text;
        return mesh;
    }

    // The Gun under the camera, with everything Gun.cs dereferences.
    static void Gun(Transform camera)
    {
        var gun = Obj<Gun>("Gun", camera, 0.3f, -0.3f, 0.5f);
        gun.gameObject.AddComponent<AudioSource>();
        // The gun's parts are children at fixed local offsets. Each field receives a reference to
        // its own new object.
        gun.rotor1 = Obj("rotor", gun.transform, 0, 0, 0.3f).transform;
        gun.buckleFront = Obj<Renderer>("buckleFront", gun.transform, 0, 0.05f, 0.1f).transform;
        gun.shotParticles = Obj<ParticleEmitter>("shotParticles", gun.transform, 0, 0, 0.6f);
        gun.drainParticles = Obj<ParticleEmitter>("drainParticles", gun.transform);
        gun.killParticles = Obj<ParticleEmitter>("killParticles", gun.transform);
        gun.senseiText = Text("senseiText", gun.transform);
        gun.suggestRestartButton = Text("suggestRestartButton", gun.transform, "Restart?", 0, 0.2f).gameObject;
        gun.suggestBackButton = Obj("suggestBackButton", gun.transform, 0, 0.3f, 0);
        // Five colors give five new materials in the same order, so buckleMaterials[0] is the
        // purple one and [4] is yellow.
        var colors = new[] { new Color(0.53f, 0f, 0.54f, 1f), Color.red, Color.green, Color.blue, Color.yellow };
        gun.buckleMaterials = Array.ConvertAll(colors, c => new Material { color = c });
    }

    // The Frontend (FrontendScript) and its cards: the level scorecard, the current run's card, the controls, the leaderboard.
    static void Frontend()
    {
        var frontend = Obj<FrontendScript>("Frontend");
        var t = frontend.transform;
        // The level number sits at (-1, 1) and the timer display at (1, 1), above the cards.
        frontend.levelNumberText = Text("levelNumber", t, "", -1, 1);
        frontend.timerDisplayMesh = Text("timerDisplay", t, "", 1, 1);

        // Scorecard builds the card with its three star texts inactive. Both the script and its
        // object are stored.
        frontend.scorecardScript = Scorecard("scorecard", t, -1);
        frontend.scorecard = frontend.scorecardScript.gameObject;

        // The current run's card sits at (1, 0), to the right of the best scorecard at x -1.
        var current = Obj("currentScorecard", t, 1, 0).transform;
        frontend.currentScorecard = current.gameObject;
        frontend.normalStar = Text("normalStar", current, "star: completed").gameObject;
        frontend.timerStar = Text("timerStar", current, "star: in time").gameObject;
        frontend.oneShotStar = Text("oneShotStar", current, "star: no shot wasted").gameObject;
        frontend.timerTextMesh = Text("timerText", current);
        frontend.accuracyTextMesh = Text("accuracyText", current);
        frontend.qualificationTextMesh = Text("qualificationText", current);
        frontend.loserTextMesh = Text("loserText", current);
        frontend.wrTextMesh = Text("wrText", current, "World record!");

        frontend.controls = Obj("controls", t, 0, -1);
        frontend.conttextTextMesh = Text("conttext", frontend.controls.transform);
        // Shares (0, -1) with the controls object.
        frontend.readyControls = Text("readyControls", t, "Shoot to start", 0, -1).gameObject;
        frontend.leaderboard = Obj("leaderboard", t, 2, 0);
        frontend.leaderboardText = Text("leaderboardText", frontend.leaderboard.transform);
        frontend.leaderboardName = Text("leaderboardName", frontend.leaderboard.transform);
        frontend.explosion = Obj<ParticleEmitter>("explosion", t);
    }

    // A cutscene (CutsceneManagerScript): two short camera shots that fade in and out, then levelToLoad.
    static void Cutscene(string levelToLoad)
    {
        var camera = Obj<Camera>("CutsceneCamera");
        camera.tag = "MainCamera";
        // A black renderer 0.5 in front of the cutscene camera.
        Obj<Renderer>("blackness", camera.transform, 0, 0, 0.5f).material.color = Color.black;
        var cutscene = Obj<CutsceneManagerScript>("CutsceneManager");
        cutscene.levelToLoad = levelToLoad;
        // Four transforms describe two shots: entry 2k is shot k's start and entry 2k+1 is its
        // end.
        cutscene.cutsceneCameras = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // Integer division gives the shot number and the remainder picks start or end. For
            // example, i = 0 gives "shot0start" at (0, 5, -10), i = 1 gives "shot0end" at (2, 5,
            // -10), and i = 3 gives "shot1end" at (12, 5, -10).
            var shot = Obj("shot" + i / 2 + (i % 2 == 0 ? "start" : "end"), null, 10 * (i / 2) + 2 * (i % 2), 5, -10).transform;
            // Even entries look straight ahead with a 10-degree pitch, and odd entries are also
            // turned 20 degrees in yaw.
            shot.localEulerAngles = new Vector3(10, 20 * (i % 2), 0);
            cutscene.cutsceneCameras[i] = shot;
        }
        // Each shot gets one time, one fade-in and one fade-out, so these arrays hold two entries
        // for the four camera transforms.
        cutscene.cameraTimes = new[] { 2f, 2f };
        cutscene.fadein = new[] { 0.5f, 0.5f };
        cutscene.fadeout = new[] { 0.5f, 0.5f };
    }

    // The Resources.Load prefabs whose placeholder needs components.
    static void Prefabs()
    {
        // Each registration hands over a builder function. The object is made each time the
        // builder runs, not now.
        EngineHost.RegisterPrefab("Fly Camera", () =>
        {
            var camera = Obj<Camera>("Fly Camera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<CharacterController>();
            camera.gameObject.AddComponent<FlycamControllerScript>();
            return camera.gameObject;
        });
        EngineHost.RegisterPrefab("Bullet", () =>
        {
            var bullet = Obj<Bullet>("Bullet");
            bullet.tag = "bullet";
            // The bullet's AimableScript sits on the bullet's own object.
            bullet.aimable = bullet.gameObject.AddComponent<AimableScript>();
            bullet.gameObject.AddComponent<Renderer>();
            bullet.gameObject.AddComponent<Rigidbody>();
            bullet.gameObject.AddComponent<Collider>();
            return bullet.gameObject;
        });
        foreach (var name in new[] { "defeatedText", "parryText" })
        {
            // Each prefab name gets its own text: "defeatedText" shows "Defeated!" and "parryText"
            // shows "Parry!".
            string text = name == "defeatedText" ? "Defeated!" : "Parry!";
            EngineHost.RegisterPrefab(name, () =>
            {
                // The foreach variable is fresh on each pass, so each builder keeps its own name
                // and text.
                var go = Text(name, null, text).gameObject;
                go.AddComponent<BouncingTextScript>();
                return go;
            });
        }
        foreach (var name in new[] { "BulletDebris", "BombExplosionEmmiter" })
            EngineHost.RegisterPrefab(name, () => Obj<ParticleEmitter>(name).gameObject);
    }
}
