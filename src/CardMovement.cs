/*
 * Lets a card be dragged. At the start it records its parent and sibling index, moves to a drag
 * canvas picked by where it came from, and stops blocking raycasts. It follows the pointer, and at
 * the end it returns to the recorded slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class CardMovement : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public Transform cardParent;
    int index;

    public void OnBeginDrag(PointerEventData eventData)
    {
        cardParent = transform.parent;

        index = transform.GetSiblingIndex();

        string cardParentString = cardParent.name;
        if(cardParentString == "PlayerHand")
        {
            var parent = GameObject.Find("FromHandDragCanvas").GetComponent<Transform>();
            // The drag canvas name is what drop handlers check to tell hand drags from field
            // drags.
            transform.SetParent(parent, false);
        }
        else if(cardParentString == "PlayerField")
        {
            var parent = GameObject.Find("FromFieldDragCanvas").GetComponent<Transform>();
            transform.SetParent(parent, false);
        }
        // Lets the pointer reach the field or card beneath, so their OnDrop fires.
        GetComponent<CanvasGroup>().blocksRaycasts = false;

    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        transform.SetParent(cardParent, false);
        // Restores the card's earlier position in its parent's order.
        transform.SetSiblingIndex(index);
        GetComponent<CanvasGroup>().blocksRaycasts = true;
    }
}
