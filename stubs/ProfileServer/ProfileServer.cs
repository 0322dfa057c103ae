// A plain stand-in for the game's profile server, which can't be had here. It keeps players in memory and
// answers the POSTs that DataTransfer sends to /profiles_ex/; clients reach it as their HTTP proxy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

public class ProfileServer
{
    private const string SECRET_KEY_PART = "SECRET_KEY_PART_PLACEHOLDER";

    private class Player
    {
        public string id;
        public int pvp = 1000;
        public int td;
        public byte[] profile;
    }

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8090").WaitForShutdown();
    }

    public static WebApplication Start(string url)
    {
        Dictionary<string, Player> players = new Dictionary<string, Player>();
        WebApplication app = WebApplication.Create();
        app.Urls.Add(url);
        app.MapPost("/profiles_ex/", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            lock(players)
            {
                return Answer(players, form);
            }
        });
        app.Start();
        return app;
    }

    private static IResult Answer(Dictionary<string, Player> players, IFormCollection form)
    {
        string signed = "101";
        foreach(KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in form)
        {
            if(field.Key != "m")
            {
                signed += field.Key + field.Value;
            }
        }
        if(form["m"] != Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(signed + SECRET_KEY_PART))))
        {
            return Results.StatusCode(403);
        }

        string id = form["i"];
        Player self = null;
        if(id != null && !players.TryGetValue(id, out self))
        {
            players[id] = self = new Player { id = id };
        }

        switch(form["c"].ToString())
        {
            case "SAVE":
                self.td = int.Parse(form["t"]);
                MemoryStream profile = new MemoryStream();
                form.Files["p"].CopyTo(profile);
                self.profile = profile.ToArray();
                return Results.Text("OK");
            case "S_R_TD":
                self.td = int.Parse(form["r"]);
                return Results.Text("OK");
            case "ATK":
                Player enemy;
                if(!players.TryGetValue(form["e"].ToString(), out enemy) || enemy.profile == null)
                {
                    return Results.NotFound();
                }
                return Results.Bytes(enemy.profile);
            case "END":
                self.pvp += form["w"] == "1" ? 10 : -10;
                return Results.Text(self.pvp.ToString());
            case "SELF":
                return Results.Text(self.pvp.ToString());
            case "INFO":
                int rating = int.Parse(form["r"]);
                List<Player> nearest = players.Values.Where(p => p != self).OrderBy(p => Math.Abs(p.pvp - rating)).Take(3).ToList();
                return Results.Text(nearest.Count == 0 ? "" : nearest[Random.Shared.Next(nearest.Count)].id);
            case "R_TAB":
                int first = int.Parse(form["x"]);
                IEnumerable<Player> places = Rating(players, form["f"]).Skip(first - 1).Take(int.Parse(form["y"]) - first + 1);
                return Results.Text(string.Join("/", places.Select(p => p.id)));
            case "R_COUNT":
                return Results.Text(players.Count.ToString());
            case "R_POS":
                return Results.Text((Rating(players, form["f"]).IndexOf(self) + 1).ToString());
            default:
                return Results.BadRequest();
        }
    }

    // Players from the highest PvP (f = 1) or TD (f = 0) rating down.
    private static List<Player> Rating(Dictionary<string, Player> players, string pvpOrTd)
    {
        return players.Values.OrderByDescending(p => pvpOrTd == "1" ? p.pvp : p.td).ToList();
    }
}
