using System;
using UnityEngine;

// The game's scenes, built in code as the engine would load them: only the objects that the scripts look up
// (../shared/SCENES.md), with blank placeholders for the art.
public static partial class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("introscene", () => { Persistent(); Intro(); });
        EngineHost.RegisterScene("loadUserData", LoadUserData);
        EngineHost.RegisterScene("mainmenu", MainMenu);
        for (int i = 1; i <= 5; i++)
        {
            int world = i - 1;
            EngineHost.RegisterScene("world" + i + "Intro", () => Cutscene(GameManagerScript.worldLevelHashtable[GameManagerScript.getWorldFromWorldIndex(world)][0]));
        }
        EngineHost.RegisterScene("credits", () => Cutscene("mainmenu"));
        Prefabs();
    }

    // Every level of the game's world tables (GameManagerScript.Start fills them) has the one level layout.
    public static void RegisterLevels()
    {
        foreach (var levels in GameManagerScript.worldLevelHashtable.Values)
            foreach (var level in levels) EngineHost.RegisterScene(level, () => Level());
    }

    // A new active object under parent (or a root), at a local position.
    public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    // A new object with one component of type T, which it returns.
    public static T Obj<T>(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) where T : Component
    {
        return Obj(name, parent, x, y, z).AddComponent<T>();
    }

    // A scorecard (ScorecardScript): the best stars of a level or a world, its best time and the world record.
    static ScorecardScript Scorecard(string name, Transform parent, float x = 0)
    {
        var card = Obj<ScorecardScript>(name, parent, x);
        card.normalStar = Text("normalStar", card.transform, "best: completed", -1).gameObject;
        card.timerStar = Text("timerStar", card.transform, "best: in time").gameObject;
        card.oneShotStar = Text("oneShotStar", card.transform, "best: no shot wasted", 1).gameObject;
        foreach (var star in new[] { card.normalStar, card.timerStar, card.oneShotStar }) star.SetActive(false);
        card.timeText = Text("timeText", card.transform, "", 0, -1);
        card.worldRecordText = Text("worldRecordText", card.transform, "", 0, -2);
        return card;
    }
}
