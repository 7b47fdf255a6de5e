/*
 * Checks the opening for each join order, a card built from its data, and the loading ring's
 * layout and fading. The Match tests read the board at 0.3 s and again 1.8 s later, when the turn
 * banner is gone.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstPlayerOpensWithFourCardsAndTheTurn()
    {
        var match = new Match(gameJoinsFirst: true);
        var scene = match.scene;
        match.Run(0.3f);
        // At 0.3 s the first player holds 3 cards; the fourth arrives as the turn begins, with
        // cost and max cost 1.
        Assert.Equal(3, match.Count(scene.playerHand));
        Assert.True(scene.turnChangePanel.activeSelf);
        Assert.Equal("Your Turn", scene.turnChangeText.text);
        Assert.Equal("TrunChange", scene.audioSource.lastPlayed.name);

        match.Run(1.8f);
        Assert.False(scene.turnChangePanel.activeSelf);
        Assert.True(scene.turnEndButton.activeSelf);
        Assert.Equal(4, match.Count(scene.playerHand));
        Assert.Equal(("1", "1"), (scene.playerCostText.text, scene.playerMaxCostText.text));
        var sent = match.Sent();
        // Each of the four dealt cards goes to the other player as a hand-card RPC.
        Assert.Equal(4, sent.Count(rpc => rpc.StartsWith("RPCOnRecievedCard(") && rpc.EndsWith(",PlayerHand)")));
        Assert.Contains("RPCCostChange(1,1)", sent);
    }

    [Fact]
    public void SecondPlayerOpensWithFourCardsAndWaits()
    {
        var match = new Match(gameJoinsFirst: false);
        var scene = match.scene;
        match.Run(0.3f);
        // The second player holds all four cards already at 0.3 s and never gets the end button.
        Assert.Equal(4, match.Count(scene.playerHand));
        Assert.Equal("Enemy Turn", scene.turnChangeText.text);
        match.Run(1.8f);
        Assert.False(scene.turnChangePanel.activeSelf);
        Assert.False(scene.turnEndButton.activeSelf);
        Assert.False(scene.gameManager.playableTurn);
    }

    [Fact]
    public void CardFromThePrefabShowsItsDataFile()
    {
        PlayerLoop.Clear();
        var scene = new BattleScene();
        scene.gameManager.CreateCard(4, scene.playerHand.transform, "PlayerHand");
        // Card 4 reads as Wizard, cost 4, power 5, defence 3.
        Assert.Contains("Your hand:   1:Wizard c4 p5 d3", scene.Board());

        // A card id with no data file fails at once.
        Assert.Throws<NullReferenceException>(() => scene.gameManager.CreateCard(6, scene.playerHand.transform, "PlayerHand"));
    }

    [Fact]
    public void LoadingRingFadesRoundItsCircle()
    {
        PlayerLoop.Clear();
        var images = BattleScene.LoadingRing().GetComponentsInChildren<Image>();
        // A zero-length frame lays the ring out without moving time.
        PlayerLoop.Frame(0);
        Assert.Equal(8, images.Length);
        for (int i = 0; i < 8; i++)
        {
            // Clockwise from the right: the third image sits straight below the centre.
            double angle = -2 * Math.PI * i / 8;
            // For image 1 the angle is −45°, placing it at about (35.355, −35.355).
            Assert.Equal(50 * Math.Cos(angle), images[i].rectTransform.anchoredPosition.x, 3);
            Assert.Equal(50 * Math.Sin(angle), images[i].rectTransform.anchoredPosition.y, 3);
        }
        Assert.Equal(-50, images[2].rectTransform.anchoredPosition.y, 3);

        PlayerLoop.Frame(1);
        // After one second image i has alpha i/8: image 0 is at 0 and image 4 at 0.5.
        Assert.Equal(Enumerable.Range(0, 8).Select(i => i / 8.0), images.Select(image => Math.Round(image.color.a, 3)));
        PlayerLoop.Frame(1);
        // One more second brings image 0 to 1 while image 4 is again 0.5.
        Assert.Equal(1, images[0].color.a, 3);
        Assert.Equal(0.5, images[4].color.a, 3);
    }
}
