/*
 * Drives a Match, the battle scene plus a socket playing the opponent, through playing cards,
 * ending turns, drawing and attacking. Each test checks the local board and the RPC strings sent,
 * then feeds the opponent's RPCs back to check the mirrored view. Actions go through scene.Command
 * or InputModule drags, and time moves only in match.Run, so results are asserted after a Run long
 * enough for their animations. Sent drains its queue, so a call before an action drops older RPCs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MoveTests
{
    /// <summary>The first player's game, its opening over and its first turn begun.</summary>
    static Match FirstTurn(params int[] deck)
    {
        var match = new Match(gameJoinsFirst: true, deck);
        // The start tests see the turn begun by 0.3 + 1.8 = 2.1 s, so 2.3 s lands past it; the
        // Sent call then drops the opening's RPCs.
        match.Run(2.3f);
        match.Sent();
        return match;
    }

    /// <summary>A card on this player's field that may attack.</summary>
    static GameObject FieldCard(BattleScene scene, int cardId)
    {
        scene.gameManager.CreateCard(cardId, scene.playerField.transform, "PlayerField");
        var card = scene.playerField.transform.GetChild(scene.playerField.transform.childCount - 1);
        // Enabled movement is what lets this card attack at once.
        card.GetComponent<CardMovement>().enabled = true;
        return card.gameObject;
    }

    [Fact]
    public void PlayingACardPaysItsCostAndMovesItToTheField()
    {
        var match = new Match(gameJoinsFirst: true, Enumerable.Repeat(1, 20).ToArray());
        var scene = match.scene;
        match.Run(0.3f);
        // At 0.3 s the opening is still running: the command is taken but nothing moves, leaving 3
        // cards in hand and none on the field.
        Assert.True(scene.Command("play 1"));
        match.Run(0.05f);
        Assert.Equal((3, 0), (match.Count(scene.playerHand), match.Count(scene.playerField)));

        match.Run(2f);
        match.Sent();
        // Commands count from 1, so "play 2" plays this second child.
        var played = scene.playerHand.transform.GetChild(1);
        scene.Command("play 2");
        match.Run(0.05f);
        Assert.Equal((3, 1), (match.Count(scene.playerHand), match.Count(scene.playerField)));
        Assert.True(played == null);
        // Cost 1 at the first turn less the Slime's cost 1 leaves 0.
        Assert.Equal("0", scene.playerCostText.text);
        Assert.Equal("FieldCreate", scene.audioSource.lastPlayed.name);
        Assert.Equal(new[] { "RPCCostChange(0)", "RPCCreateCardField(1,PlayerField)" }, match.Sent());
        // The card just played from hand may not attack the leader.
        Assert.False(scene.Command("leader 1"));

        // Refused: too little cost, then a full field, then a card that comes from the field.
        var kept = scene.playerHand.transform.GetChild(1);
        // With cost 0 the Slime is refused and the kept card stays at index 1.
        scene.Command("play 2");
        match.Run(0.05f);
        Assert.Equal((3, 1, 1), (match.Count(scene.playerHand), match.Count(scene.playerField), kept.GetSiblingIndex()));
        scene.gameManager.cost = 5;
        // Cost 5 and four more cards fill the field to five, so the next "play 1" is refused for a
        // full field.
        for (int i = 0; i < 4; i++) FieldCard(scene, 1);
        scene.Command("play 1");
        var fromField = scene.playerField.transform.GetChild(2).gameObject;
        // Dragging a card already on the field onto it is no play: cost stays 5 and the card keeps
        // index 2.
        InputModule.Drag(fromField, scene.playerField);
        match.Run(0.05f);
        Assert.Equal((3, 5, 5, 2), (match.Count(scene.playerHand), match.Count(scene.playerField), scene.gameManager.cost, fromField.transform.GetSiblingIndex()));

        // The other side: its hand card goes to the enemy field and its cost is shown.
        match.Receive(1, "RPCOnRecievedCard", 2, "PlayerHand");
        match.Receive(2, "RPCCostChange", 0);
        // The enemy's hand card is removed as its Goblin (id 2, c2 p2 d3) appears on the enemy
        // field, leaving the enemy hand empty.
        match.Receive(1, "RPCCreateCardField", 2, "PlayerField");
        match.Run(0.4f);
        Assert.Equal("0", scene.enemyCostText.text);
        Assert.Contains("Enemy hand:  \nEnemy field: 1:Goblin c2 p2 d3\n", scene.Board());
    }

    [Fact]
    public void EndingTheTurnHandsItToTheOtherPlayer()
    {
        var match = FirstTurn(Enumerable.Repeat(1, 20).ToArray());
        var scene = match.scene;
        scene.Command("play 1");
        Assert.True(scene.Command("end"));
        Assert.False(scene.turnEndButton.activeSelf);
        Assert.Equal("Click", scene.audioSource.lastPlayed.name);
        Assert.False(scene.Command("end"));
        // 0.7 s on, the banner shows; the turn flag drops and the turn RPC goes out only after 1.5
        // s more.
        match.Run(0.7f);
        Assert.Equal("Enemy Turn", scene.turnChangeText.text);
        Assert.Equal("TrunChange", scene.audioSource.lastPlayed.name);
        match.Run(1.5f);
        Assert.False(scene.gameManager.playableTurn);
        Assert.Contains("RPCPlayableTurnChange()", match.Sent());

        // The other player ends its turn: this one's turn comes back with more cost and a card.
        match.Receive(1, "RPCCostChange", 1, 1);
        // Receiving the opponent's turn change gives the turn back; the cost RPC before it sets
        // the enemy cost and max cost shown.
        match.Receive(1, "RPCPlayableTurnChange");
        match.Run(0.7f);
        Assert.Equal("Your Turn", scene.turnChangeText.text);
        Assert.Equal(("1", "1"), (scene.enemyCostText.text, scene.enemyMaxCostText.text));
        match.Run(1.8f);
        Assert.True(scene.gameManager.playableTurn);
        Assert.True(scene.turnEndButton.activeSelf);
        // Max cost grows from 1 to 2 and cost refills to it; the hand goes 4, minus the played
        // card, plus one drawn, back to 4.
        Assert.Equal(("2", "2"), (scene.playerCostText.text, scene.playerMaxCostText.text));
        Assert.Equal(4, match.Count(scene.playerHand));
        // The field Slime regains its movement at the turn start, so it may attack.
        Assert.True(scene.playerField.transform.GetChild(0).GetComponent<CardMovement>().enabled);
        var sent = match.Sent();
        Assert.Contains("RPCCostChange(2,2)", sent);
        Assert.Contains("RPCOnRecievedCard(1,PlayerHand)", sent);
    }

    [Fact]
    public void DrawingShowsOnBothScreensUpToTheHandLimitAndTheEmptyDeck()
    {
        // The second player opens with four cards, so this five-card deck has one card left.
        var match = new Match(gameJoinsFirst: false, 1, 1, 1, 1, 1);
        var scene = match.scene;
        var gameManager = scene.gameManager;
        match.Run(2f);
        match.Sent();

        // The last card: the deck is shown used up at once, here and there.
        gameManager.DrawCard();
        // The used-up deck shows before any frame runs.
        Assert.True(scene.deadDrawCard.activeSelf);
        match.Run(0.3f);
        Assert.Equal(5, match.Count(scene.playerHand));
        Assert.Equal("DrawCard", scene.audioSource.lastPlayed.name);
        Assert.Equal(new[] { "RPCDrawAnim()", "RPCDeadDrawCard()", "RPCOnRecievedCard(1,PlayerHand)" }, match.Sent());

        // With 9 cards in hand the drawn card is lost.
        gameManager.playerDeckList = Enumerable.Repeat(2, 5).ToList();
        // Hand 5 plus four draws reaches 9; the fifth is taken from the deck but lost, so only
        // four card RPCs go out and the deck ends at 0.
        for (int i = 0; i < 5; i++)
        {
            gameManager.DrawCard();
            match.Run(0.3f);
        }
        Assert.Equal((9, 0), (match.Count(scene.playerHand), gameManager.playerDeckList.Count));
        Assert.Equal(4, match.Sent().Count(rpc => rpc == "RPCOnRecievedCard(2,PlayerHand)"));

        // Drawing from the empty deck loses.
        gameManager.DrawCard();
        // No frame is needed: the loss is shown as the empty draw happens.
        Assert.Equal("LOSE", scene.resultText.text);
        Assert.Equal(new[] { "RPCDrawCardResult()" }, match.Sent());

        // The other side.
        match.Receive(1, "RPCOnRecievedCard", 3, "PlayerHand");
        match.Receive(1, "RPCDrawAnim");
        match.Receive(1, "RPCDeadDrawCard");
        match.Receive(1, "RPCDrawCardResult");
        match.Run(0.3f);
        Assert.Contains("Enemy hand:  1:[hidden]\n", scene.Board());
        Assert.True(scene.enemyDeadDrawCard.activeSelf);
        Assert.Equal("WIN!", scene.resultText.text);
    }

    [Fact]
    public void AttackingACardDamagesOrDestroysBothOnBothScreens()
    {
        var match = FirstTurn();
        var scene = match.scene;
        // Wizard 5/3 on Wizard: both die. Dragon 6/6 on Goblin 2/3: the Goblin dies. Slime 1/2 on
        // Dragon: the Slime dies. Slime on Slime: both live.
        foreach (int id in new[] { 4, 2, 5, 1 }) match.Receive(1, "RPCOnRecievedCard", id, "PlayerField");
        match.Run(0.1f);
        var attackers = new[] { 4, 5, 1, 1 }.Select(id => FieldCard(scene, id)).ToArray();
        var defenders = Enumerable.Range(0, 4).Select(i => scene.enemyField.transform.GetChild(i).gameObject).ToArray();
        match.Sent();
        // Command indexes count from 1 on each side: our first card attacks the enemy's first.
        Assert.True(scene.Command("attack 1 1"));
        match.Run(0.5f);
        Assert.Equal("Battle", scene.audioSource.lastPlayed.name);
        match.Run(1f);
        for (int i = 1; i < 4; i++)
        {
            Assert.True(InputModule.Drag(attackers[i], defenders[i]));
            match.Run(1.5f);
        }
        Assert.Equal(new[] { false, true, false, true }, attackers.Select(card => card != null));
        Assert.Equal(new[] { false, false, true, true }, defenders.Select(card => card != null));
        // Defence falls by the other card's power: our Dragon 6 − 2 = 4, the enemy Dragon 6 − 1 =
        // 5, each Slime 2 − 1 = 1.
        Assert.Contains("Enemy field: 1:Dragon c5 p6 d5  2:Slime c1 p1 d1\nYour field:  1:Dragon c5 p6 d4  2:Slime c1 p1 d1\n", scene.Board());
        Assert.False(InputModule.Drag(attackers[1], defenders[2]));
        // Sides in these RPCs are named from the receiver's view: our Dragon's new defence 4 is
        // sent as "enemy", the enemy Goblin's loss as "player".
        Assert.Equal(new[]
        {
            "RPCBattleAnim(Wizard,3,Wizard,3)", "RPCOnRecievedDestroyCard(Wizard,enemy,3)", "RPCOnRecievedDestroyCard(Wizard,player,3)",
            "RPCBattleAnim(Dragon,6,Goblin,3)", "RPCCardBattleDefenceChange(Dragon,4,enemy,6)", "RPCOnRecievedDestroyCard(Goblin,player,3)",
            "RPCBattleAnim(Slime,2,Dragon,6)", "RPCCardBattleDefenceChange(Dragon,5,player,6)", "RPCOnRecievedDestroyCard(Slime,enemy,2)",
            "RPCBattleAnim(Slime,2,Slime,2)", "RPCCardBattleDefenceChange(Slime,1,player,2)", "RPCCardBattleDefenceChange(Slime,1,enemy,2)",
        }, match.Sent());

        // The other side: its Dragon attacks this side's Slime, which dies.
        match.Receive(1, "RPCBattleAnim", "Dragon", "5", "Slime", "1");
        match.Run(0.3f);
        Assert.Equal(scene.playerField.transform.GetChild(1).position.y, scene.enemyField.transform.GetChild(0).position.y);
        match.Run(0.5f);
        // Sides read from this screen's view again: "enemy" lowers the enemy Dragon to 4, "player"
        // destroys our Slime.
        match.Receive(1, "RPCCardBattleDefenceChange", "Dragon", "4", "enemy", 5);
        match.Receive(1, "RPCOnRecievedDestroyCard", "Slime", "player", "1");
        match.Run(0.1f);
        Assert.Contains("Enemy field: 1:Dragon c5 p6 d4  2:Slime c1 p1 d1\nYour field:  1:Dragon c5 p6 d4\n", scene.Board());
    }

    [Fact]
    public void AttackingTheLeaderLowersItsHPUntilTheWin()
    {
        var match = FirstTurn();
        var scene = match.scene;
        var dragon = FieldCard(scene, 5);
        var slime = FieldCard(scene, 1);
        match.Sent();
        Assert.True(scene.Command("leader 1"));
        match.Run(1.5f);
        // The Dragon's power 6 takes the enemy leader from 20 to 14.
        Assert.Equal("14", scene.enemyHPText.text);
        Assert.False(InputModule.Drag(dragon, scene.enemyLeader));
        Assert.Equal(new[] { "RPCAttackLeaderAnim(Dragon,6)", "RPCOnRecievedHP(14)" }, match.Sent());

        // One HP left lets the Slime's power 1 finish the leader: 0 and WIN.
        scene.gameManager.enemyHP = 1;
        InputModule.Drag(slime, scene.enemyLeader);
        match.Run(1.5f);
        Assert.Equal(("0", "WIN"), (scene.enemyHPText.text, scene.resultText.text));
        Assert.Contains("RPCOnRecievedHP(0)", match.Sent());

        // The other side: its Wizard strikes this side's leader.
        match.Receive(1, "RPCOnRecievedCard", 4, "PlayerField");
        match.Receive(1, "RPCAttackLeaderAnim", "Wizard", "3");
        match.Receive(1, "RPCOnRecievedHP", 15);
        match.Run(0.5f);
        Assert.Equal("15", scene.playerHPText.text);
        match.Receive(1, "RPCOnRecievedHP", 0);
        match.Run(0.1f);
        Assert.Equal(("0", "LOSE"), (scene.playerHPText.text, scene.resultText.text));
    }
}
