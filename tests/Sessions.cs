using System;
using System.Text;
using UnityEngine;
using zaldeLix;

// A fresh session of the library in its own process, over a given save folder: `Tests.dll <script> <dir>`.
public static class Sessions
{
    /// <summary>
    /// args[0] is the script and args[1] the save folder. Nothing here flushes, so the files the
    /// save run leaves behind are written by Quit. The load run prints "stat achievement blob".
    /// </summary>
    public static int Main(string[] args)
    {
        Boot.Start(args[1]);
        var player = Boot.JoinInitialized();
        if (args[0] == "save")
        {
            player.SetStat("StatTotalWins", 7);
            player.SetAchievement("AchCity", 100f);
            player.SaveData("blob", Encoding.UTF8.GetBytes("saved"), code => { });
            Title.SaveData("title", Encoding.UTF8.GetBytes("common"), code => { });
            EngineHost.Quit();
        }
        else
        {
            string blob = "";
            player.LoadData("blob", (data, code) => blob = Encoding.UTF8.GetString(data));
            Console.WriteLine(player.GetStat("StatTotalWins", 0) + " " + player.GetAchievement("AchCity") + " " + blob);
        }
        return 0;
    }
}
