/*
 * Covers the iOS save plug-in, the remove-ads purchase and the ads shown on leaving a match. The
 * purchase test turns on UnityPurchasing.TestApproves and, in a finally block, turns it off and
 * clears the receipts that were stored. Both are static and would otherwise carry into later
 * tests. The ad tests pick a seed so the random roll on returning to the menu lands in a chosen
 * band, then read the console output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Jobs 13 to 15: the iOS save plug-in, the remove-ads purchase, and the ads.</summary>
public class ServicesTests
{
    [Fact]
    public void IosSaveLoadsBackTheSameBytes()
    {
        string name = "ios-" + Guid.NewGuid();
        bool saved = false;
        // The bytes include 0 and 255, so zero and high bytes must survive the round trip.
        SFIOSSaveGame.SaveGame(name, new byte[] { 1, 2, 0, 255 }, ok => saved = ok);
        Assert.True(saved);
        byte[] loaded = null;
        SFIOSSaveGame.LoadGame(name, data => loaded = data, null);
        Assert.Equal(new byte[] { 1, 2, 0, 255 }, loaded);
        // loaded is set to an empty array first, so Assert.Null passes only if the callback ran
        // with null for the missing name.
        loaded = new byte[0];
        SFIOSSaveGame.LoadGame("missing-" + name, data => loaded = data, null);
        Assert.Null(loaded);
    }

    [Fact]
    public void RemoveAdsFailsUnpaidAndAnApprovedPurchaseRemovesThemForGood()
    {
        World.Start();
        // TestApproves is still false here, so the purchase fails; the price and the restore
        // message are read from console output.
        World.Type("call SFLobby.OnRemoveAdsButtonClicked", "wait 0.5");
        Assert.Equal("Purchase Failed!", World.Text("MessageText"));
        Assert.Contains("=> $0.99", World.Output(() => World.Type("call SFIAPManager.GetProductPrice battle_pong_ad_free")));
        Assert.Contains("Not supported on this platform. Current = Android", World.Output(() => World.Type("call SFLobby.OnSettingsRestorePurchaseButtonClicked")));

        // The private static receipt store is fetched now so the finally block can empty it.
        var receipts = (Dictionary<string, string>)typeof(UnityPurchasing).GetField("_receipts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        UnityPurchasing.TestApproves = true;
        try
        {
            string output = World.Output(() => World.Type("call SFMessageDialog.OnOkButtonClicked", "wait 0.5", "call SFLobby.OnRemoveAdsButtonClicked", "wait 0.5"));
            Assert.Equal("Ads Removed Succesfully!", World.Text("MessageText"));
            Assert.Equal(1, PlayerPrefs.GetInt("removed_ads"));
            Assert.Null(World.Find<SFAdPlacement>());
            Assert.Contains("[admob] banner banner hidden", output);
            Assert.Contains("PurchaseAny", AppMetrica.Instance.Events);
            Kochava.Event sent = Kochava.Tracker.LastSent;
            Assert.Equal(Kochava.EventType.Purchase, sent.type);
            Assert.Equal(0.99f, sent.price);
            Assert.Contains("battle_pong_ad_free", sent.receiptJson);
            Assert.False(string.IsNullOrEmpty(sent.receiptSignature));

            // World.Start gives a fresh prefs file and resets SFLobby.RemovedAds, so ads still
            // counting as removed after it must come from the receipt kept in UnityPurchasing, not
            // from the removed_ads pref.
            World.Start();
            Assert.True(SFLobby.RemovedAds);
            Assert.False(World.Find<SFLobby>().RemoveAdsButton.interactable);
        }
        finally
        {
            UnityPurchasing.TestApproves = false;
            receipts.Clear();
        }
    }

    /// <summary>
    /// Enters practice, exits and confirms, then seeds UnityEngine.Random with the first seed below
    /// 1000 whose first System.Random draw satisfies roll, and returns the console output of one
    /// more second. The choice relies on the first UnityEngine.Random draw after InitState(s)
    /// matching new System.Random(s).NextDouble(); if no seed fits, First throws.
    /// </summary>
    static string ReturnToMenu(Func<double, bool> roll, string prefs = null)
    {
        World.Start(prefs);
        World.Type("call SFLobby.OnPracticeModeButtonClicked", "wait 0.2", "call SFSystem.OnExitButtonClicked", "call SFSystem.OnExitYesButtonClicked");
        UnityEngine.Random.InitState(Enumerable.Range(0, 1000).First(s => roll(new System.Random(s).NextDouble())));
        return World.Output(() => World.Run(1));
    }

    [Fact]
    public void ReturningToTheMenuShowsAnAdUnlessAdsWereRemoved()
    {
        // A draw below 0.15 shows the rewarded video, one from 0.15 up to 0.25 shows an
        // interstitial, and 0.25 or more shows nothing.
        string output = ReturnToMenu(v => v < 0.15);
        Assert.Contains("[unity ads] showing rewardedVideo, watched", output);
        Assert.Contains("watched_unity_ads_video", AppMetrica.Instance.Events);
        Assert.Equal(Kochava.EventType.AdView, Kochava.Tracker.LastSent.type);
        Assert.Equal(1, PlayerPrefs.GetInt("sent_view_event"));
        Assert.Contains("[admob] banner banner shown", output);

        Assert.Contains("[admob] showing interstitial", ReturnToMenu(v => v >= 0.15 && v < 0.25));
        Assert.DoesNotContain("showing", ReturnToMenu(v => v >= 0.25));

        // A prefs file with removed_ads set to 1 suppresses both the video and the banner, even
        // for a draw below 0.15.
        string prefs = World.NewPrefs();
        System.IO.File.WriteAllText(prefs, "removed_ads\t1\n");
        output = ReturnToMenu(v => v < 0.15, prefs);
        Assert.DoesNotContain("showing", output);
        Assert.DoesNotContain("banner banner shown", output);

        bool? watched = null;
        // The video player reports the video as watched through its callback.
        SFVideoPlayer.Instance.PlayVideo(w => watched = w);
        Assert.True(watched);
    }
}
