// The start. Unity loads the game's scripts and can't run here: this does the engine's part and no more.
// It makes the scene's objects, sets DataTransfer's receivers and runs its coroutines, a command a line.
using System;
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;

public class Example
{
    /// <summary>
    /// Needs the device id and player name as its first two arguments; with fewer, indexing args
    /// throws before any command runs.
    /// </summary>
    public static void Main(string[] args)
    {
        // Static.GetUniqueID reads this back, so runs started with different ids act as different
        // players.
        SystemInfo.deviceUniqueIdentifier = args[0];
        PPlayer.name = args[1];
        Static.instance = new Static();
        TextGUI.instance = new TextGUI();

        // Reverses the encoding done for save, so a profile saved with "save hi", sent as "aGk=",
        // prints as hi.
        DataTransfer.OnReciveProfile = profile => Console.WriteLine("profile: " + Encoding.UTF8.GetString(Convert.FromBase64String(profile)));
        DataTransfer.OnReciveRatingTab = tab => Console.WriteLine("table: " + string.Join(" ", tab.Select(info => info.udid)));
        DataTransfer.OnReciveRatingCount = count => Console.WriteLine("count: " + count);

        string line;
        while((line = Console.ReadLine()) != null)
        {
            // Arguments are split on single spaces; a missing one or a non-number throws and ends
            // the program.
            string[] a = line.Split(' ');
            IEnumerator job = null;
            switch(a[0])
            {
                case "save":
                    // Substring(5) skips "save " and keeps the rest with its spaces; a bare "save"
                    // has only four characters and throws.
                    job = DataTransfer.Save(Convert.ToBase64String(Encoding.UTF8.GetBytes(line.Substring(5))));
                    break;
                case "td":
                    PPlayer.resources[ResourceType.RatingTD] = int.Parse(a[1]);
                    job = DataTransfer.SaveRating(PPlayer.resources[ResourceType.RatingTD]);
                    break;
                case "self":
                    job = DataTransfer.GetSelfInfo();
                    break;
                case "enemy":
                    // Found enemies go into PPlayer.pvpEnemies, which holds slots 0 to 2, so a
                    // larger slot throws when the callback runs.
                    job = DataTransfer.GetEnemyInfo(int.Parse(a[1]), int.Parse(a[2]), (info, slot) =>
                    {
                        PPlayer.pvpEnemies[slot] = info;
                        Console.WriteLine("enemy in slot " + slot + ": " + info.udid);
                    });
                    break;
                case "pvp":
                    Static.instance.sManager = new PvPSManager();
                    Static.instance.uManager = new BattleUManager();
                    break;
                case "attack":
                    job = DataTransfer.Attack(a.Length > 1 ? a[1] : "");
                    break;
                case "end":
                    job = DataTransfer.EndGame(a[1] == "1");
                    break;
                case "table":
                    // Places are 1-based and inclusive: "table 1 2 0" asks for the top two by TD,
                    // and a last argument of 1 asks by PvP instead.
                    job = DataTransfer.GetRatingTable(int.Parse(a[1]), int.Parse(a[2]), a[3] == "1");
                    break;
                case "pos":
                    job = DataTransfer.GetRatingPos(a[1] == "1", place => Console.WriteLine("place: " + place));
                    break;
                case "count":
                    job = DataTransfer.GetRatingCount();
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
            // Drives the job to its end at once; commands that set no job skip this.
            while(job != null && job.MoveNext())
            {
            }
        }
    }
}
