/*
 * Checks DataTransfer's requests end to end against a ProfileServer that each test object starts
 * for itself, with the game's statics reset in the constructor. Every HttpClient uses that server
 * as its proxy, so the posts WWW makes reach it. Run sets the device id before draining a
 * coroutine, so one test can act as several players.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// One class, so that the game's static state is not shared between tests running at once.
public class DataTransferTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the server take a free port, which server.Urls then reports.
    /// </summary>
    private readonly WebApplication server = ProfileServer.Start("http://127.0.0.1:0");

    public DataTransferTests()
    {
        HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
        Static.instance = new Static();
        TextGUI.instance = new TextGUI();
        PPlayer.pvpEnemies = new PvpInfo[3];
        PPlayer.name = "Player";
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public void Dispose()
    {
        server.StopAsync().Wait();
    }

    // The engine's StartCoroutine, run to the end on the given device.
    static void Run(string device, IEnumerator job)
    {
        SystemInfo.deviceUniqueIdentifier = device;
        while(job.MoveNext())
        {
        }
    }

    static string Md5(string text)
    {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }

    [Fact]
    public void Md5SumAddsTheSecretPartForVersion101Only()
    {
        // For version 101 the text hashed is the version, the data, then the secret part, as the
        // server checks; for 100 the secret part is left out.
        Assert.Equal(Md5("101cSELFi7SECRET_KEY_PART_PLACEHOLDER"), DataTransfer.Md5Sum("cSELFi7"));
        Assert.Equal(Md5("100cSELFi7"), DataTransfer.Md5Sum("cSELFi7", "100"));
    }

    [Fact]
    public void AttackGetsTheProfileThatTheEnemySaved()
    {
        string profile = null;
        DataTransfer.OnReciveProfile = p => profile = p;
        Run("bob", DataTransfer.Save("AQID"));
        Run("alice", DataTransfer.Attack("bob"));
        Assert.Equal("AQID", profile);
    }

    [Fact]
    public void FailedAttackInPvPDropsTheEnemyWhenOnlineAndGoesBackToTheCity()
    {
        Static.instance.sManager = new PvPSManager();
        // An id the server never saw and an empty id both get a 404; each must clear slot 1 and
        // return to NewCity with a red server-error message.
        foreach(string enemyId in new[] { "nobody", "" })
        {
            Application.LoadLevel("PvP");
            TextGUI.instance = new TextGUI();
            PPlayer.pvpEnemies[1] = PvpInfo.parse(enemyId);
            Run("alice", DataTransfer.Attack(enemyId));
            Assert.Null(PPlayer.pvpEnemies[1]);
            Assert.Equal("NewCity", Application.loadedLevelName);
            Assert.Equal("gui_message_servererror", TextGUI.instance.messageKey);
            Assert.Equal(TextGUI.Colors.Red, TextGUI.instance.messageColor);
        }

        Application.internetReachability = NetworkReachability.NotReachable;
        PPlayer.pvpEnemies[1] = PvpInfo.parse("nobody");
        Run("alice", DataTransfer.Attack("nobody"));
        Assert.Equal("nobody", PPlayer.pvpEnemies[1].udid);
    }

    [Fact]
    public void WonBattleInPvPTakesTheServersRatingAndShowsItsChange()
    {
        Static.instance.sManager = new PvPSManager();
        Static.instance.uManager = new BattleUManager();
        // The server starts every player at 1000 and adds 10 for a win, hence 1010 and a change of
        // 10.
        PPlayer.resources[ResourceType.RatingPvP] = 1000;
        Run("alice", DataTransfer.EndGame(true));
        Assert.Equal(1010, PPlayer.resources[ResourceType.RatingPvP]);
        Assert.Equal(10, (Static.instance.uManager as BattleUManager).resourcesLoot[ResourceType.RatingPvP]);
    }

    [Fact]
    public void FindEnemyFillsTheSlotAndPausesPvPWhenOnlyTheSameEnemyIsLeft()
    {
        DataTransfer.EnemyReceiver fill = (info, slot) => PPlayer.pvpEnemies[slot] = info;
        // bob's request registers him on the server, making him the only player that alice's
        // search can find.
        Run("bob", DataTransfer.GetSelfInfo());
        Run("alice", DataTransfer.GetEnemyInfo(1000, 2, fill));
        Assert.Equal("bob", PPlayer.pvpEnemies[2].udid);

        // Cleared so the unlock time checked below can only come from this search, which finds bob
        // again though he already holds slot 2.
        PPlayer.scenariosUnlock.Clear();
        Run("alice", DataTransfer.GetEnemyInfo(1000, 0, fill));
        Assert.Null(PPlayer.pvpEnemies[0]);
        Assert.True(PPlayer.scenariosUnlock[Player.pvpStamp] > Production.currentTimestamp);
    }

    [Fact]
    public void TablePlaceAndCountFollowTheSavedRatings()
    {
        string[] table = null;
        int place = 0;
        int count = 0;
        DataTransfer.OnReciveRatingTab = tab => table = tab.Select(info => info.udid).ToArray();
        DataTransfer.OnReciveRatingCount = n => count = n;
        // bob's save is expected to send this TD rating, placing him between alice at 70 and carol
        // at 50.
        PPlayer.resources[ResourceType.RatingTD] = 60;
        Run("bob", DataTransfer.Save("AQID"));
        Run("alice", DataTransfer.SaveRating(70));
        Run("carol", DataTransfer.SaveRating(50));

        Run("bob", DataTransfer.GetRatingTable(1, 2, false));
        Assert.Equal(new[] { "alice", "bob" }, table);
        Run("alice", DataTransfer.GetRatingPos(false, n => place = n));
        Assert.Equal(1, place);
        // carol's win lifts her to 1010 PvP while alice and bob stay at 1000, so she alone heads
        // the PvP table.
        Run("carol", DataTransfer.EndGame(true));
        Run("bob", DataTransfer.GetRatingTable(1, 1, true));
        Assert.Equal(new[] { "carol" }, table);
        Run("bob", DataTransfer.GetRatingCount());
        Assert.Equal(3, count);
    }

    [Fact]
    public void SelfInfoTakesTheServersPvPRating()
    {
        // The server's 1000 for a newly created player must replace the local 5.
        PPlayer.resources[ResourceType.RatingPvP] = 5;
        Run("alice", DataTransfer.GetSelfInfo());
        Assert.Equal(1000, PPlayer.resources[ResourceType.RatingPvP]);
    }
}
