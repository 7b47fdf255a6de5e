/*
 * Runs a player's attack on an enemy card and its replay. A card dragged from the player's field
 * and dropped on a card under EnemyField waits briefly and is then locked. Its name and defence
 * text, with the defender's, go to GameManager.BattleAnim before the local lunge tween plays.
 * GameManager.CardBattle settles the fight afterwards. BattleAnim here rebuilds the same lunge
 * from those strings alone: it looks the attacker up under EnemyField and the defender under
 * PlayerField, refilling FieldChildObject for each search.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class AttackedCard : MonoBehaviour, IDropHandler
{
    [SerializeField]
    private CardMovement cardMovement;

    /// <summary>
    /// Scratch list of one field's children, rebuilt on every lookup in BattleAnim.
    /// </summary>
    private GameObject[] FieldChildObject;

    public void OnDrop(PointerEventData eventData)
    {
        CardController attackCard = eventData.pointerDrag.GetComponent<CardController>();
        CardController defenceCard = GetComponent<CardController>();

        string defenceCardParent = transform.parent.gameObject.name;
        string attackCardParent = attackCard.transform.parent.gameObject.name;

        // At drop time the dragged card still sits under the drag canvas CardMovement gave it, so
        // FromFieldDragCanvas means it came from PlayerField; cards dragged from the hand are
        // ignored here.
        if(defenceCardParent == "EnemyField" && attackCardParent == "FromFieldDragCanvas")
        {
            StartCoroutine(EnableWait(attackCard, defenceCard));
        }
    }

    private IEnumerator EnableWait(CardController attackCard, CardController defenceCard)
    {
        // Gives OnEndDrag time to put the attacker back in its field slot before positions are
        // read.
        yield return new WaitForSeconds(0.2f);

        // Turning off the attacker's CardMovement stops it being dragged again, so it attacks
        // once. Done as soon as it is back in its slot, before the strike plays.
        attackCard.movement.enabled = false;

        Vector3 target = defenceCard.transform.position;
        // Read after the return to the slot, so the second tween brings the card back to its place
        // in the field.
        Vector3 current = attackCard.transform.position;

        string attackCardName = attackCard.model.name;
        // Name plus displayed defence text are the only keys sent, so the other side can find the
        // same cards among its own field children.
        string attackCardDefenceText = attackCard.transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>().text;
        string defenceCardName = defenceCard.model.name;
        string defenceCardDefenceText = defenceCard.transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>().text;

        GameManager.instance.BattleAnim(attackCardName, attackCardDefenceText, defenceCardName, defenceCardDefenceText);  
        // Sending first gives the replay a head start; both sides then wait 0.2 s before the
        // lunge.
        yield return new WaitForSeconds(0.2f);

        GameManager.instance.soundManager.SoundEffect(GameManager.instance.soundManager.Battle);
        attackCard.transform.DOMove(target, 0.25f);
        // Each wait matches its tween length, so the return starts only when the lunge ends.
        yield return new WaitForSeconds(0.25f);

        attackCard.transform.DOMove(current, 0.25f);
        yield return new WaitForSeconds(0.25f);

        // Worked timing: 0.2 + 0.2 + 0.25 + 0.25 + 0.2 = 1.1 s from drop to CardBattle.
        yield return new WaitForSeconds(0.2f);
        
        GameManager.instance.CardBattle(attackCard, defenceCard);
    }

    public IEnumerator BattleAnim(string attackCardName, string attackCardDefenceText, string defenceCardName, string defenceCardDefenceText)
    {
        // Kept per replay, so a second attack that arrives during this one can't take its cards.
        GameObject attackCard = null;
        GameObject defenceCard = null;
        GameObject enemyField = GameManager.instance.EnemyField;
        // Reallocated on each call, sized to the current number of cards on that field.
        FieldChildObject = new GameObject[enemyField.transform.childCount];
        for(int i = 0; i < enemyField.transform.childCount; i++)
        {
             FieldChildObject[i] = enemyField.transform.GetChild(i).gameObject;
        }

        for(int i = 0; i < enemyField.transform.childCount; i++)
        {  

            // Match by name and defence text; with duplicates the last matching child wins, and
            // with no match attackCard stays null.
            if (FieldChildObject[i].transform.Find("NameText").gameObject.GetComponent<TextMeshProUGUI>().text == attackCardName && FieldChildObject[i].transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>().text == attackCardDefenceText)
            {
                attackCard = FieldChildObject[i];
            }
        }

        GameObject playerField = GameManager.instance.PlayerField; 
        FieldChildObject = new GameObject[playerField.transform.childCount];
        for(int i = 0; i < playerField.transform.childCount; i++)
        {
             FieldChildObject[i] = playerField.transform.GetChild(i).gameObject;
        }

        for(int i = 0; i < playerField.transform.childCount; i++)
        {  
            if (FieldChildObject[i].transform.Find("NameText").gameObject.GetComponent<TextMeshProUGUI>().text == defenceCardName && FieldChildObject[i].transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>().text == defenceCardDefenceText)
            {
                defenceCard = FieldChildObject[i];
            }
        }

        // Positions are taken before the pause, so the card returns to where it was when the
        // replay began.
        Vector3 current = attackCard.transform.position;
        Vector3 target = defenceCard.transform.position; 

        yield return new WaitForSeconds(0.2f);

        GameManager.instance.soundManager.SoundEffect(GameManager.instance.soundManager.Battle);
        attackCard.transform.DOMove(target, 0.25f);
        yield return new WaitForSeconds(0.25f);

        attackCard.transform.DOMove(current, 0.25f);
        yield return new WaitForSeconds(0.25f);
    }
}
