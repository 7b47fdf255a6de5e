/*
 * Runs a player's attack on the enemy leader and its replay. A card dragged from the player's
 * field and dropped here is locked after a short wait. Its name and defence text go to
 * GameManager.AttackLeaderAnim, and it lunges at EnemyLeader and back. The card's power then goes
 * to GameManager.LeaderHPChange. AttackLeaderAnim finds the attacker among EnemyField's children
 * by those two strings and lunges it at PlayerLeader, using the serialized soundManager rather
 * than GameManager's.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class AttackedLeader : MonoBehaviour, IDropHandler
{
    [SerializeField]
    private CardMovement cardMovement;

    [SerializeField]
    private GameObject EnemyLeader;
    [SerializeField]
    private GameObject PlayerLeader;

    private GameObject[] FieldChildObject;

    [SerializeField]
    private SoundManager soundManager;

    public void OnDrop(PointerEventData eventData)
    {
        CardController attackCard = eventData.pointerDrag.GetComponent<CardController>();
        string attackCardParent = attackCard.transform.parent.gameObject.name;

        // Only the drag canvas is checked, so any card dragged from PlayerField may hit the
        // leader.
        if(attackCardParent == "FromFieldDragCanvas")
        {
            StartCoroutine(EnableWait(attackCard));
        }
    }   

    private IEnumerator EnableWait(CardController attackCard)
    {
        yield return new WaitForSeconds(0.2f);

        // Disabling movement stops the card from attacking again after one strike. Done as soon as
        // it is back in its slot, so it can't be dragged again while this strike plays.
        attackCard.movement.enabled = false;

        Vector3 target = EnemyLeader.transform.position;
        // Captured once the card is back in its slot, so the return tween ends there.
        Vector3 current = attackCard.transform.position;

        string attackCardName = attackCard.model.name;
        string attackCardDefenceText = attackCard.transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>().text;

        GameManager.instance.AttackLeaderAnim(attackCardName, attackCardDefenceText);  
        yield return new WaitForSeconds(0.2f);

        soundManager.SoundEffect(soundManager.Battle);
        attackCard.transform.DOMove(target, 0.25f);
        yield return new WaitForSeconds(0.25f);

        attackCard.transform.DOMove(current, 0.25f);
        yield return new WaitForSeconds(0.25f);

        // HP changes 1.1 s after the drop (0.2 + 0.2 + 0.25 + 0.25 + 0.2).
        yield return new WaitForSeconds(0.2f);
        
        // Damage is the attacker's model power; a card of power 3 sends 3.
        GameManager.instance.LeaderHPChange(attackCard.model.power);
    }

    public IEnumerator AttackLeaderAnim(string attackCardName, string attackCardDefenceText)
    {
        // Kept per replay, so a second strike that arrives during this one can't take its card.
        GameObject attackCard = null;
        GameObject enemyField = GameManager.instance.EnemyField;
        FieldChildObject = new GameObject[enemyField.transform.childCount];
        for(int i = 0; i < enemyField.transform.childCount; i++)
        {
             FieldChildObject[i] = enemyField.transform.GetChild(i).gameObject;
        }

        for(int i = 0; i < enemyField.transform.childCount; i++)
        {  

            // The last child matching both texts is used; no match leaves attackCard null.
            if (FieldChildObject[i].transform.Find("NameText").gameObject.GetComponent<TextMeshProUGUI>().text == attackCardName && FieldChildObject[i].transform.Find("DefencePanel").gameObject.transform.Find("DefenceText").gameObject.GetComponent<TextMeshProUGUI>().text == attackCardDefenceText)
            {
                attackCard = FieldChildObject[i];
            }
        }

        Vector3 current = attackCard.transform.position;
        // The replay aims at PlayerLeader because the attacker it found sits on EnemyField.
        Vector3 target = PlayerLeader.transform.position; 

        yield return new WaitForSeconds(0.2f);

        soundManager.SoundEffect(soundManager.Battle);
        attackCard.transform.DOMove(target, 0.25f);
        yield return new WaitForSeconds(0.25f);

        attackCard.transform.DOMove(current, 0.25f);
        yield return new WaitForSeconds(0.25f);
    }

}
