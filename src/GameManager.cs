/*
 * Runs one side of a two-player card match over Photon PUN. Each client keeps its own deck, hand,
 * field, cost and HP, and sends each local change to the other client through an RPC aimed at
 * Others. Start runs FirstTurnSet, where actor number 1 takes the first turn. Afterwards
 * TurnChange makes both clients flip their turn flags together. Cards come from one shared prefab,
 * and the other client finds its copies by the text of their NameText and DefenceText children.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameManager : MonoBehaviourPunCallbacks
{
    [SerializeField] CardController cardPrefab;

    [SerializeField] Transform playerHand;
    [SerializeField] Transform playerField;
    [SerializeField] Transform enemyHand;
    [SerializeField] Transform enemyField;

    /// <summary>
    /// Set only by the first GameManager to wake; any later instance leaves it pointing at the
    /// first.
    /// </summary>
    public static GameManager instance;

    [SerializeField] TextMeshProUGUI playerHPText;
    public int playerHP;
    [SerializeField] TextMeshProUGUI enemyHPText;
    public int enemyHP;

    [SerializeField] GameObject ResultPanel;
    [SerializeField] TextMeshProUGUI ResultText;

    [SerializeField] GameObject HandParentObject;
    /// <summary>
    /// Scratch arrays refilled from a parent's children each time a lookup runs; they carry nothing
    /// from one call to the next.
    /// </summary>
    GameObject[] HandChildObject;
    GameObject FieldParentObject;
    GameObject[] FieldChildObject;

    public GameObject PlayerField;
    public GameObject EnemyField;

    /// <summary>
    /// True while this client may act; it changes only after the 1.5 s turn banner in FirstTurnSet
    /// or RPCTurnChage.
    /// </summary>
    public bool playableTurn;
    public GameObject PlayerHand;

    [SerializeField] GameObject TurnEndButton;
    [SerializeField] GameObject PlayerCostPanel;
    [SerializeField] GameObject EnemyCostPanel;
    [SerializeField] TextMeshProUGUI playerMaxCostText;
    /// <summary>
    /// Starts at 0 and grows by one at the start of each of this player's turns, and cost is reset
    /// to it then: on the third own turn both are 3.
    /// </summary>
    int maxCost;
    public TextMeshProUGUI playerCostText;
    public int cost;
    public TextMeshProUGUI enemyMaxCostText;
    public TextMeshProUGUI enemyCostText;

    [SerializeField] GameObject FromFieldDragCanvas;

    [SerializeField] GameObject TurnChangePanel;
    [SerializeField] TextMeshProUGUI turnChangeText;

    [SerializeField] AttackedCard attackedCard;
    [SerializeField] AttackedLeader attackedLeader;
    [SerializeField] GameObject DrawCardObject;
    [SerializeField] GameObject DrawCardObjectEnemy;
    /// <summary>
    /// Left false during the opening deal, so those draws create cards at once without the
    /// deck-to-hand tween; set true after the opening hand is dealt.
    /// </summary>
    bool isDrawAnim;
    public SoundManager soundManager;
    [SerializeField] GameObject DeadDrawCard;
    [SerializeField] GameObject EnemyDeadDrawCard;

    /// <summary>
    /// Card ids still to draw, duplicates allowed; each draw removes one entry, and drawing from an
    /// empty list loses the game.
    /// </summary>
    public List<int> playerDeckList;

    /// <summary>
    /// Hides the result panel, the turn-end button and both cost panels and zeroes the cost, before
    /// StartGame shows the cost panels and runs the opening.
    /// </summary>
    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }

        ResultPanel.SetActive(false);
        TurnEndButton.SetActive(false);
        maxCost = 0;
        cost = maxCost;
        PlayerCostPanel.SetActive(false);
        EnemyCostPanel.SetActive(false);

    }

    // Start is called before the first frame update
    public void Start()
    {
        StartGame();
    }

    public void StartGame()
    {
        PlayerCostPanel.SetActive(true);
        EnemyCostPanel.SetActive(true);
        StartCoroutine(FirstTurnSet());
    }

    /// <summary>
    /// 初期ゲーム開始時にセットするメソッド
    /// </summary>
    /// <returns></returns>
    IEnumerator FirstTurnSet()
    {
        yield return new WaitForSeconds(0.2f);
        soundManager.SoundEffect(soundManager.TrunChange);
        // Actor 1 draws three now and one more as its turn draw, four in all; the other player
        // draws four and waits, so both open with four cards.
        if (PhotonNetwork.LocalPlayer.ActorNumber == 1)
        {
            for (int i = 0; i < 3; i++)
            {
                DrawCard();
            }
            isDrawAnim = true;
            turnChangeText.text = "Your Turn";
            TurnChangePanel.SetActive(true);
            yield return new WaitForSeconds(1.5f);
            TurnChangePanel.SetActive(false);
            playableTurn = true;
            TurnEndButton.SetActive(true);
            maxCost++;
            playerMaxCostText.text = maxCost.ToString();
            cost = maxCost;
            playerCostText.text = cost.ToString();
            // Shows this player's new cost on the other client's enemy cost labels.
            photonView.RPC("RPCCostChange", RpcTarget.Others, maxCost, cost);
            DrawCard();
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                DrawCard();
            }
            isDrawAnim = true;
            turnChangeText.text = "Enemy Turn";
            TurnChangePanel.SetActive(true);
            yield return new WaitForSeconds(1.5f);
            TurnChangePanel.SetActive(false);
            playableTurn = false;
        }
    }

    public void TurnChange()
    {
        soundManager.SoundEffect(soundManager.Click);
        // Targets All, so the sender runs the same switch and both clients flip playableTurn
        // together.
        photonView.RPC("RPCPlayableTurnChange", RpcTarget.All);
    }

    /// <summary>
    /// ターン切替
    /// </summary>
    [PunRPC]
    void RPCPlayableTurnChange()
    {
        StartCoroutine(RPCTurnChage());
    }

    /// <summary>
    /// ターン切替の処理
    /// </summary>
    /// <returns></returns>
    IEnumerator RPCTurnChage()
    {
        yield return new WaitForSeconds(0.6f);
        soundManager.SoundEffect(soundManager.TrunChange);
        // Each client flips its own flag, so the two stay opposite as long as they started
        // opposite. Only the client gaining the turn raises its cost, re-enables its field cards
        // and draws.
        if (playableTurn)
        {
            turnChangeText.text = "Enemy Turn";
            TurnChangePanel.SetActive(true);
            yield return new WaitForSeconds(1.5f);
            TurnChangePanel.SetActive(false);
            playableTurn = false;
        }
        else if (!playableTurn)
        {
            turnChangeText.text = "Your Turn";
            TurnChangePanel.SetActive(true);
            yield return new WaitForSeconds(1.5f);
            TurnChangePanel.SetActive(false);
            playableTurn = true;
            TurnEndButton.SetActive(true);
            maxCost++;
            playerMaxCostText.text = maxCost.ToString();
            cost = maxCost;
            playerCostText.text = cost.ToString();
            photonView.RPC("RPCCostChange", RpcTarget.Others, maxCost, cost);
            EnableChange();
            DrawCard();
        }
    }

    [PunRPC]
    void RPCCostChange(int maxCost, int cost)
    {
        enemyMaxCostText.text = maxCost.ToString();
        enemyCostText.text = cost.ToString();
    }
    /// <summary>
    /// Drawing from an empty deck loses at once and tells the other client it won. With nine or
    /// more cards in hand the draw is burnt: a random entry is removed and no card is made. Either
    /// way, a deck emptied by this draw turns on DeadDrawCard here and its twin on the other
    /// client.
    /// </summary>
    public void DrawCard()
    {
        if(playerDeckList.Count == 0)
        {
            Result("LOSE");
            photonView.RPC("RPCDrawCardResult", RpcTarget.Others);
        }
        else
        {
            if (PlayerHand.transform.childCount < 9)
            {
                int random = UnityEngine.Random.Range(0, playerDeckList.Count);
                int CreateCardId = playerDeckList[random];
                StartCoroutine(DrawAnim(CreateCardId, random));
                photonView.RPC("RPCDrawAnim", RpcTarget.Others);
            }
            else
            {
                int random = UnityEngine.Random.Range(0, playerDeckList.Count);
                playerDeckList.Remove(playerDeckList[random]);
            }
            if(playerDeckList.Count == 0)
            {
                DeadDrawCard.SetActive(true);
                photonView.RPC("RPCDeadDrawCard", RpcTarget.Others);
            }
        }
    }

    [PunRPC]
    void RPCDeadDrawCard()
    {
        EnemyDeadDrawCard.SetActive(true);
    }

    [PunRPC]
    void RPCDrawAnim()
    {
        StartCoroutine(DrawAnimEnemy());
    }

    /// <summary>
    /// During the opening deal the card appears at once. Otherwise the deck image tweens to the
    /// hand and snaps back first. CreateCard then adds the card to playerHand and sends the other
    /// client a hidden copy.
    /// </summary>
    IEnumerator DrawAnim(int CreateCardId, int random)
    {
        // Removes the first entry equal to the drawn id. With duplicate ids the deck ends the same
        // as removing index random. Done before the animation's wait, so DrawCard sees a used-up
        // deck at once.
        playerDeckList.Remove(playerDeckList[random]);
        if (isDrawAnim == true)
        {
            Vector3 objectPos = DrawCardObject.transform.position;
            Vector3 handPos = PlayerHand.transform.position;
            soundManager.SoundEffect(soundManager.DrawCard);
            DrawCardObject.transform.DOMove(handPos, 0.25f);
            yield return new WaitForSeconds(0.25f);
            DrawCardObject.transform.DOMove(objectPos, 0f);
        }
        CreateCard(CreateCardId, playerHand, "PlayerHand");
    }

    /// <summary>
    /// Plays only the deck-to-hand tween on the receiving side; the hidden card itself arrives
    /// through RPCOnRecievedCard.
    /// </summary>
    IEnumerator DrawAnimEnemy()
    {
        if (isDrawAnim == true)
        {
            Vector3 objectPos = DrawCardObjectEnemy.transform.position;
            Vector3 handPos = enemyHand.transform.position;
            soundManager.SoundEffect(soundManager.DrawCard);
            DrawCardObjectEnemy.transform.DOMove(handPos, 0.25f);
            yield return new WaitForSeconds(0.25f);
            DrawCardObjectEnemy.transform.DOMove(objectPos, 0f);
        }
    }

    /// <summary>
    /// Sets HidePanel and CardMovement on the shared prefab and then instantiates it, so each new
    /// copy takes that state. Cards placed in playerField get CardMovement off until EnableChange
    /// at the next own turn. The other client learns of them through RPCCreateCardField, which
    /// animates before building. Any other target sends RPCOnRecievedCard right after Instantiate,
    /// and transName tells the receiver which side to build on.
    /// </summary>
    public void CreateCard(int cardId, Transform trans, string transName)
    {
        cardPrefab.transform.Find("HidePanel").gameObject.SetActive(false);
        cardPrefab.GetComponent<CardMovement>().enabled = true;

        if (trans == playerField)
        {
            cardPrefab.GetComponent<CardMovement>().enabled = false;
            photonView.RPC("RPCCreateCardField", RpcTarget.Others, cardId, transName);
            soundManager.SoundEffect(soundManager.FieldCreate);
        }

        Instantiate(cardPrefab, trans).Init(cardId);

        if (trans != playerField) { photonView.RPC("RPCOnRecievedCard", RpcTarget.Others, cardId, transName); }

    }

    /// <summary>
    /// 相手のフィールドに場に出たカードの処理
    /// </summary>
    /// <param name="cardId"></param>
    /// <param name="transName"></param>
    [PunRPC]
    void RPCCreateCardField(int cardId, string transName)
    {
        StartCoroutine(CreateCardField(cardId, transName));
    }

    /// <summary>
    /// Needs at least one card under enemyHand. The first hidden hand card is tweened toward the
    /// field, since the receiver can't tell which one was played; the card actually removed is
    /// chosen later by name in DestroyHandCard.
    /// </summary>
    IEnumerator CreateCardField(int cardId, string transName)
    {
        soundManager.SoundEffect(soundManager.FieldCreate);
        GameObject FirstChild = enemyHand.transform.GetChild(0).gameObject;
        Vector3 cardFieldPos = enemyField.transform.position;
        FirstChild.transform.DOMove(cardFieldPos, 0.25f);
        yield return new WaitForSeconds(0.25f);
        RPCOnRecievedCard(cardId, transName);
    }

    /// <summary>
    /// 自分のターン開始時に攻撃カードの操作を許可する
    /// </summary>
    private void EnableChange()
    {
        // Re-enables CardMovement on every card on this player's field, including cards played
        // last turn, which CreateCard left disabled.
        FieldChildObject = new GameObject[PlayerField.transform.childCount];
        for (int i = 0; i < PlayerField.transform.childCount; i++)
        {
            FieldChildObject[i] = PlayerField.transform.GetChild(i).gameObject;
        }
        for (int i = 0; i < PlayerField.transform.childCount; i++)
        {
            FieldChildObject[i].GetComponent<CardMovement>().enabled = true;
        }
    }

    /// <summary>
    /// カード同士が当たったときの処理
    /// </summary>
    /// <param name="attackCard"></param>
    /// <param name="defenceCard"></param>
    public void CardBattle(CardController attackCard, CardController defenceCard)
    {
        // Current defence is read from each card's DefenceText label, because damage is written
        // back there, while power comes from model.power. Each card takes the other's power: at or
        // above its defence it is destroyed, otherwise its label drops by that power. Example:
        // attacker power 3 defence 2 against defender power 1 defence 3; 3 >= 3 destroys the
        // defender and 1 < 2 leaves the attacker at 1.
        TextMeshProUGUI defenceText = defenceCard.transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>();
        int dTextInt = int.Parse(defenceText.text);
        TextMeshProUGUI attackText = attackCard.transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>();
        int aTextInt = int.Parse(attackText.text);

        if (attackCard.model.power >= dTextInt)
        {
            if(defenceCard.model.power >= aTextInt)
            {
                Destroy(attackCard.gameObject);
                // Sides are named from the receiver's view: the attacker sits on its enemy field,
                // the defender on its player field. The pre-damage defence lets the receiver pick
                // the right copy among same-named cards.
                photonView.RPC("RPCOnRecievedDestroyCard", RpcTarget.Others, attackCard.model.name, "enemy", aTextInt.ToString());

            }
            else
            {
                int beforeDefence = aTextInt;
                aTextInt -= defenceCard.model.power;
                attackText.text = aTextInt.ToString();
                // beforeDefence is sent so the receiver changes only the copy whose label still
                // shows the old value.
                photonView.RPC("RPCCardBattleDefenceChange", RpcTarget.Others, attackCard.model.name, attackText.text, "enemy", beforeDefence);
            }
            Destroy(defenceCard.gameObject);
            photonView.RPC("RPCOnRecievedDestroyCard", RpcTarget.Others, defenceCard.model.name, "player", dTextInt.ToString());
        }
        else if(attackCard.model.power < dTextInt)
        {
            int beforeDefence = dTextInt;
            dTextInt -= attackCard.model.power;
            defenceText.text = dTextInt.ToString();
            photonView.RPC("RPCCardBattleDefenceChange", RpcTarget.Others, defenceCard.model.name, defenceText.text, "player", beforeDefence);
            if (defenceCard.model.power >= aTextInt)
            {
                Destroy(attackCard.gameObject);
                photonView.RPC("RPCOnRecievedDestroyCard", RpcTarget.Others, attackCard.model.name, "enemy", aTextInt.ToString());
            }
            else
            {
                beforeDefence = aTextInt;
                aTextInt -= defenceCard.model.power;
                attackText.text = aTextInt.ToString();
                photonView.RPC("RPCCardBattleDefenceChange", RpcTarget.Others, attackCard.model.name, attackText.text, "enemy", beforeDefence);
            }
        }
    }

    /// <summary>
    /// 相手側のターンの時に生成したカードの処理
    /// </summary>
    /// <param name="cardId"></param>
    /// <param name="transName"></param>
    [PunRPC]
    void RPCOnRecievedCard(int cardId, string transName)
    {
        // Hand cards arrive face down under enemyHand. Field cards arrive face up under
        // enemyField, and one hand card with the same name is removed. Any other transName does
        // nothing.
        if(transName == "PlayerHand")
        {
            cardPrefab.transform.Find("HidePanel").gameObject.SetActive(true);
            cardPrefab.GetComponent<CardMovement>().enabled = false;
            Instantiate(cardPrefab, enemyHand).Init(cardId);
        }
        else if(transName == "PlayerField")
        {
            cardPrefab.transform.Find("HidePanel").gameObject.SetActive(false);
            cardPrefab.GetComponent<CardMovement>().enabled = false;
            CardController fieldCard = Instantiate(cardPrefab, enemyField);
            fieldCard.Init(cardId);
            DestroyHandCard(fieldCard.model.name);
        }
    }

    /// <summary>
    /// 画面上のカードを削除するためのメソッド
    /// </summary>
    /// <param name="createCardName"></param>
    private void DestroyHandCard(string createCardName)
    {
        // Removes at most one card, the first whose NameText matches, so with duplicate names only
        // one copy goes per call; with no match nothing changes.
        HandChildObject = new GameObject[HandParentObject.transform.childCount];
        for (int i = 0; i < HandParentObject.transform.childCount; i++)
        {
            HandChildObject[i] = HandParentObject.transform.GetChild(i).gameObject;
        }
        for (int i = 0; i < HandParentObject.transform.childCount; i++)
        {
            TextMeshProUGUI text = HandChildObject[i].transform.Find("NameText").gameObject.GetComponent<TextMeshProUGUI>();
            if(text.text == createCardName)
            {
                Destroy(HandChildObject[i]);
                break;
            }
        }
    }

    /// <summary>
    /// カードの子オブジェクトを取得しそれを削除する機能
    /// </summary>
    /// <param name="destroyCardName"></param>
    /// <param name="destroyField"></param>
    [PunRPC]
    void RPCOnRecievedDestroyCard(string destroyCardName, string destroyField, string destroyCardDefence)
    {
        // Matches on name and defence text together, so of two same-named cards only the one
        // showing the sent defence goes; at most one card is removed.
        if (destroyField == "player")
        {
            FieldParentObject = PlayerField;
        }
        else
        {
            FieldParentObject = EnemyField;
        }
        FieldChildObject = new GameObject[FieldParentObject.transform.childCount];
        for (int i = 0; i < FieldParentObject.transform.childCount; i++)
        {
            FieldChildObject[i] = FieldParentObject.transform.GetChild(i).gameObject;
        }
        for (int i = 0; i < FieldParentObject.transform.childCount; i++)
        {
            TextMeshProUGUI text = FieldChildObject[i].transform.Find("NameText").gameObject.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI textDefence = FieldChildObject[i].transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>();
            if (text.text == destroyCardName && textDefence.text == destroyCardDefence)
            {
                Destroy(FieldChildObject[i]);
                break;
            }
        }
    }

    /// <summary>
    /// 攻撃したときにディフェンスの値を相手側の情報にも反映させる
    /// </summary>
    /// <param name="name"></param>
    /// <param name="changeDefence"></param>
    [PunRPC]
    void RPCCardBattleDefenceChange(string name, string changeDefence, string field, int beforeDefence)
    {
        // Only a card with this name whose label still shows beforeDefence is updated, then the
        // loop stops. Example: two same-named cards showing 3 and 5, with beforeDefence 5 and
        // changeDefence 2: only the 5 becomes 2.
        if (field == "player")
        {
            FieldParentObject = PlayerField;
        }
        else
        {
            FieldParentObject = EnemyField;
        }
        FieldChildObject = new GameObject[FieldParentObject.transform.childCount];
        for (int i = 0; i < FieldParentObject.transform.childCount; i++)
        {
            FieldChildObject[i] = FieldParentObject.transform.GetChild(i).gameObject;
        }
        for (int i = 0; i < FieldParentObject.transform.childCount; i++)
        {
            TextMeshProUGUI text = FieldChildObject[i].transform.Find("NameText").gameObject.GetComponent<TextMeshProUGUI>();
            if (text.text == name)
            {
                TextMeshProUGUI textDefence = FieldChildObject[i].transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>();
                if(textDefence.text == beforeDefence.ToString())
                {
                    textDefence.text = changeDefence;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// リーダーのHPを変更するメソッド
    /// </summary>
    /// <param name="attackPower"></param>
    public void LeaderHPChange(int attackPower)
    {
        // Lowers the local copy of the opponent's HP, clamps it at 0 and wins at 0 or below; the
        // other client receives the value as its own playerHP. Example: enemyHP 3 hit by 5 gives
        // -2, shown and sent as 0.
        enemyHP -= attackPower;
        if(enemyHP <= 0)
        {
            enemyHP = 0;
            enemyHPText.text = enemyHP.ToString();
            Result("WIN");
            photonView.RPC("RPCOnRecievedHP", RpcTarget.Others, enemyHP);
        }
        else
        {
            enemyHPText.text = enemyHP.ToString();
            photonView.RPC("RPCOnRecievedHP", RpcTarget.Others, enemyHP);
        }
    }

    /// <summary>
    /// 相手側のHPの処理
    /// </summary>
    /// <param name="hp"></param>
    [PunRPC]
    void RPCOnRecievedHP(int hp)
    {
        // Overwrites rather than subtracts, so this client's HP always equals what the attacker
        // computed.
        playerHP = hp;
        playerHPText.text = playerHP.ToString();
        if (playerHP <= 0) 
        {
            Result("LOSE");
        }
    }

    /// <summary>
    /// 勝敗結果
    /// </summary>
    /// <param name="result"></param>
    void Result(string result)
    {
        // Only sets the result label and shows the panel.
        ResultText.text = result;
        ResultPanel.SetActive(true);
    }

    [PunRPC]
    void RPCDrawCardResult()
    {
        Result("WIN!");
    }

    public void OnTurnEndButton()
    {
        TurnEndButton.SetActive(false);
    }

    public void BattleAnim(string attackCardName, string attackCardDefenceText, string defenceCardName, string defenceCardDefenceText)
    {
        // Only notifies the other client, which plays the animation through attackedCard using
        // these names and defence texts.
        photonView.RPC("RPCBattleAnim", RpcTarget.Others, attackCardName, attackCardDefenceText, defenceCardName, defenceCardDefenceText);
    }

    [PunRPC]
    public void RPCBattleAnim(string attackCardName, string attackCardDefenceText, string defenceCardName, string defenceCardDefenceText)
    {
        StartCoroutine(attackedCard.BattleAnim(attackCardName, attackCardDefenceText, defenceCardName, defenceCardDefenceText));
    }

    public void AttackLeaderAnim(string attackCardName, string attackCardDefenceText)
    {
        // Only notifies the other client, which plays the animation through attackedLeader.
        photonView.RPC("RPCAttackLeaderAnim", RpcTarget.Others, attackCardName, attackCardDefenceText);
    }

    [PunRPC]
    public void RPCAttackLeaderAnim(string attackCardName, string attackCardDefenceText)
    {
        StartCoroutine(attackedLeader.AttackLeaderAnim(attackCardName, attackCardDefenceText));
    }
}
