/*
 * Builds the battle scene in code. It creates the canvas objects, a sound manager, an inactive
 * card prefab and a game manager, then fills their fields by reflection under the field names the
 * game scripts declare. Command turns a typed line into a drag or click through InputModule on
 * those same objects. Board reads their text components and active flags back into plain text. The
 * constructor must run first; every object it makes joins PlayerLoop's list at once, and its
 * behaviours wake on the next Frame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The battle scene, built in code as the engine would load it from the scene file, with the
/// console standing in for the screen (Board) and the mouse (Command).
/// </summary>
public class BattleScene
{
    public readonly GameManager gameManager;
    public readonly CardController cardPrefab;
    public readonly AudioSource audioSource;
    /// <summary>
    /// Public so that Command and Board reach the very objects the game manager was wired to.
    /// </summary>
    public readonly GameObject playerHand, playerField, enemyHand, enemyField, enemyLeader;
    public readonly GameObject turnEndButton, turnChangePanel, resultPanel, deadDrawCard, enemyDeadDrawCard;
    public readonly TextMeshProUGUI playerHPText, enemyHPText, playerCostText, playerMaxCostText, enemyCostText, enemyMaxCostText, turnChangeText, resultText;

    public BattleScene()
    {
        // The y values are the only positions set. InputModule.Drag passes the target's position
        // as the pointer position, so a drop on the player field carries y = -150.
        var canvas = Make("Canvas");
        playerHand = Make("PlayerHand", canvas, -400);
        playerField = Make("PlayerField", canvas, -150);
        enemyHand = Make("EnemyHand", canvas, 400);
        enemyField = Make("EnemyField", canvas, 150);
        Make("FromHandDragCanvas", canvas);
        var fromFieldDragCanvas = Make("FromFieldDragCanvas", canvas);
        enemyLeader = Make("EnemyLeader", canvas, 300);
        var playerLeader = Make("PlayerLeader", canvas, -300);
        enemyHPText = Text("EnemyHPText", enemyLeader, "20");
        playerHPText = Text("PlayerHPText", playerLeader, "20");
        var playerCostPanel = Make("PlayerCostPanel", canvas);
        playerCostText = Text("PlayerCostText", playerCostPanel, "0");
        playerMaxCostText = Text("PlayerMaxCostText", playerCostPanel, "0");
        var enemyCostPanel = Make("EnemyCostPanel", canvas);
        enemyCostText = Text("EnemyCostText", enemyCostPanel, "0");
        enemyMaxCostText = Text("EnemyMaxCostText", enemyCostPanel, "0");
        turnChangePanel = Make("TurnChangePanel", canvas);
        turnChangeText = Text("TurnChangeText", turnChangePanel);
        // Hidden at start; Board prints turnChangeText only while the game has this panel active.
        turnChangePanel.SetActive(false);
        resultPanel = Make("ResultPanel", canvas);
        resultText = Text("ResultText", resultPanel);
        turnEndButton = Make("TurnEndButton", canvas);
        var drawCard = Make("DrawCard", canvas, -250);
        var drawCardEnemy = Make("DrawCardEnemy", canvas, 250);
        deadDrawCard = Make("DeadDrawCard", canvas, -250);
        // Starts inactive; Board adds "deck used up" only after the game turns it on.
        deadDrawCard.SetActive(false);
        enemyDeadDrawCard = Make("EnemyDeadDrawCard", canvas, 250);
        enemyDeadDrawCard.SetActive(false);

        var sound = Make("SoundManager");
        audioSource = sound.AddComponent<AudioSource>();
        var soundManager = sound.AddComponent<SoundManager>();
        Set(soundManager, ("audioSource", audioSource));
        // Each name must match a field declared on SoundManager. Otherwise GetField returns null
        // and Set throws a NullReferenceException.
        foreach (string clip in new[] { "DrawCard", "FieldCreate", "Click", "Battle", "TrunChange" })
        {
            Set(soundManager, (clip, new AudioClip { name = clip }));
        }

        // The card prefab is an asset, not part of the scene: it sits under an inactive holder.
        var prefabs = Make("Prefabs");
        // With the holder inactive, activeInHierarchy is false for the card. So PlayerLoop never
        // wakes or updates the prefab's behaviours, and InputModule finds no handlers on it.
        // Instantiate copies only the card's own active flag, which is true, so clones run once
        // placed under an active hand.
        prefabs.SetActive(false);
        var card = Make("Card", prefabs);
        cardPrefab = card.AddComponent<CardController>();
        var cardView = card.AddComponent<CardView>();
        card.AddComponent<CardMovement>();
        var attackedCard = card.AddComponent<AttackedCard>();
        card.AddComponent<CanvasGroup>();
        // DefenceText sits under DefencePanel because Card in Board looks it up through that
        // panel.
        Set(cardView, ("nameText", Text("NameText", card)), ("defenceText", Text("DefenceText", Make("DefencePanel", card))),
            ("hidePanel", Make("HidePanel", card)), ("costText", Text("CostText", card)), ("powerText", Text("PowerText", card)),
            ("iconImage", Make("Icon", card).AddComponent<Image>()));

        // The "leader F" command drops onto this object, so its drop handlers are
        // AttackedLeader's.
        var attackedLeader = enemyLeader.AddComponent<AttackedLeader>();
        Set(attackedLeader, ("EnemyLeader", enemyLeader), ("PlayerLeader", playerLeader), ("soundManager", soundManager));

        var manager = Make("GameManager");
        // Received RPCs go to the view with the same ViewID. Both players' scenes therefore give
        // the game manager 1 and the player field 2.
        manager.AddComponent<PhotonView>().ViewID = 1;
        gameManager = manager.AddComponent<GameManager>();
        // Some objects are passed twice, once as a Transform and once as a GameObject, because the
        // game manager has a field of each kind for them.
        Set(gameManager, ("cardPrefab", cardPrefab), ("playerHand", playerHand.transform), ("playerField", playerField.transform),
            ("enemyHand", enemyHand.transform), ("enemyField", enemyField.transform), ("playerHPText", playerHPText), ("enemyHPText", enemyHPText),
            ("ResultPanel", resultPanel), ("ResultText", resultText), ("HandParentObject", enemyHand), ("PlayerField", playerField),
            ("EnemyField", enemyField), ("PlayerHand", playerHand), ("TurnEndButton", turnEndButton), ("PlayerCostPanel", playerCostPanel),
            ("EnemyCostPanel", enemyCostPanel), ("playerMaxCostText", playerMaxCostText), ("playerCostText", playerCostText),
            ("enemyMaxCostText", enemyMaxCostText), ("enemyCostText", enemyCostText), ("FromFieldDragCanvas", fromFieldDragCanvas),
            ("TurnChangePanel", turnChangePanel), ("turnChangeText", turnChangeText), ("attackedCard", attackedCard),
            ("attackedLeader", attackedLeader), ("DrawCardObject", drawCard), ("DrawCardObjectEnemy", drawCardEnemy),
            ("soundManager", soundManager), ("DeadDrawCard", deadDrawCard), ("EnemyDeadDrawCard", enemyDeadDrawCard));
        // Matches the "20" the HP texts were created with, so the first Board already agrees with
        // the game state.
        gameManager.playerHP = gameManager.enemyHP = 20;
        // Card ids 1 to 5, each repeated four times in order: 1,1,1,1,2,2,2,2,… up to 5, which
        // makes 20 cards.
        gameManager.playerDeckList = Enumerable.Range(1, 5).SelectMany(id => Enumerable.Repeat(id, 4)).ToList();

        playerField.AddComponent<PhotonView>().ViewID = 2;
        Set(playerField.AddComponent<DropField>(), ("gameManager", gameManager));

        var button = turnEndButton.AddComponent<Button>();
        // UnityEvent calls listeners in the order they were added, so TurnChange runs before
        // OnTurnEndButton on each click.
        button.onClick.AddListener(gameManager.TurnChange);
        button.onClick.AddListener(gameManager.OnTurnEndButton);
    }

    /// <summary>The loading ring shown while the second player is awaited.</summary>
    public static GameObject LoadingRing()
    {
        var ring = Make("Loading");
        ring.AddComponent<LoadingAnimPlayer>();
        // Eight Image children; LoadingAnimPlayer drives them, and a caller can read back each
        // dot's colour alpha.
        for (int i = 0; i < 8; i++)
        {
            Make("Dot" + i, ring).AddComponent<Image>();
        }
        return ring;
    }

    /// <summary>
    /// The mouse: "play H", "attack F E", "leader F" and "end", numbered from 1 as the board shows
    /// the cards. False when nothing takes the drag or the click.
    /// </summary>
    public bool Command(string command)
    {
        // An empty or all-space line leaves words empty, so words[0] throws
        // IndexOutOfRangeException.
        string[] words = command.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        // Turns the 1-based number in words[word] into a child index. For "attack 2 1" it picks
        // field child 1 and enemy child 0. Text that is not a number throws FormatException, and 0
        // or a number past the end throws ArgumentOutOfRangeException.
        GameObject Card(GameObject parent, int word) => parent.transform.GetChild(int.Parse(words[word]) - 1).gameObject;
        switch (words[0])
        {
            // False when the hand card has no enabled begin-drag handler, and then no drop reaches
            // the field.
            case "play": return InputModule.Drag(Card(playerHand, 1), playerField);
            case "attack": return InputModule.Drag(Card(playerField, 1), Card(enemyField, 2));
            case "leader": return InputModule.Drag(Card(playerField, 1), enemyLeader);
            // False when the button object is inactive or its Button is disabled.
            case "end": return InputModule.Click(turnEndButton);
            default: return false;
        }
    }

    /// <summary>The screen, as text.</summary>
    public string Board()
    {
        var lines = new List<string>
        {
            $"Enemy HP {enemyHPText.text}  cost {enemyCostText.text}/{enemyMaxCostText.text}" + (enemyDeadDrawCard.activeSelf ? "  deck used up" : ""),
            "Enemy hand:  " + Cards(enemyHand),
            "Enemy field: " + Cards(enemyField),
            "Your field:  " + Cards(playerField),
            "Your hand:   " + Cards(playerHand),
            $"Your HP {playerHPText.text}  cost {playerCostText.text}/{playerMaxCostText.text}" + (deadDrawCard.activeSelf ? "  deck used up" : ""),
        };
        if (turnEndButton.activeSelf) lines.Add("[Turn end]");
        if (turnChangePanel.activeSelf) lines.Add(turnChangeText.text);
        if (resultPanel.activeSelf) lines.Add("Result: " + resultText.text);
        // Empty until something calls PlayOneShot, because lastPlayed stays null.
        lines.Add("Sound: " + audioSource.lastPlayed?.name);
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Numbers children from 1, the same numbering Command expects. A child whose HidePanel is
    /// active shows as [hidden] with no values.
    /// </summary>
    static string Cards(GameObject parent) =>
        string.Join("  ", Enumerable.Range(0, parent.transform.childCount).Select(i => $"{i + 1}:" + Card(parent.transform.GetChild(i))));

    /// <summary>Name, cost, power and defence as the card's texts show them.</summary>
    static string Card(Transform card) => card.Find("HidePanel").gameObject.activeSelf ? "[hidden]"
        : $"{Shown(card, "NameText")} c{Shown(card, "CostText")} p{Shown(card, "PowerText")} d{Shown(card.Find("DefencePanel"), "DefenceText")}";

    /// <summary>
    /// Throws NullReferenceException if the named child or its text component is missing.
    /// </summary>
    static string Shown(Transform parent, string child) => parent.Find(child).GetComponent<TextMeshProUGUI>().text;

    static GameObject Make(string name, GameObject parent = null, float y = 0)
    {
        var made = new GameObject(name);
        // A null parent leaves the object at the root. The position is stored as given, with no
        // parent offset.
        made.transform.SetParent(parent?.transform, false);
        made.transform.position = new Vector3(0, y, 0);
        return made;
    }

    static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        var made = Make(name, parent).AddComponent<TextMeshProUGUI>();
        made.text = text;
        return made;
    }

    /// <summary>Sets serialized fields, as the scene file does.</summary>
    static void Set(object target, params (string field, object value)[] values)
    {
        foreach (var (field, value) in values)
        {
            // NonPublic finds private fields declared on the target's own type, not private fields
            // of its base classes. A missing field throws NullReferenceException, and a value of
            // the wrong type throws ArgumentException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
