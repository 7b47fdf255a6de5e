/*
 * Plays a card from the hand onto this field. On the player's turn, if the field holds fewer than
 * five cards and the cost can be paid, the cost is deducted and the new total is sent to other
 * clients by RPC. A new card is then built from the id under this field, and the dragged one is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Photon.Pun;
using TMPro;

public class DropField : MonoBehaviourPunCallbacks, IDropHandler
{
    [SerializeField]
    private GameManager gameManager;

    public void OnDrop(PointerEventData eventData)
    {
        CardController card = eventData.pointerDrag.GetComponent<CardController>();

        if(card.movement != null)
        {
            // With cost 5 and a card costing 3, the play is allowed and cost becomes 2; a sixth
            // card is refused because childCount must be under 5.
            if(gameManager.playableTurn && gameManager.PlayerField.transform.childCount < 5 && gameManager.cost >= card.model.cost && card.transform.parent.name == "FromHandDragCanvas")
            {
                
                if(card.transform.parent.name == "FromHandDragCanvas")
                {
                    gameManager.cost -= card.model.cost;
                    gameManager.playerCostText.text = gameManager.cost.ToString();

                    photonView.RPC("RPCCostChange", RpcTarget.Others, gameManager.cost);
                }
                
                // A fresh card is built from the id instead of reparenting the dragged object.
                gameManager.CreateCard(card.model.cardId, transform, transform.name);
                Destroy(card.gameObject);
            }
        }
    }

    [PunRPC]
    void RPCCostChange(int enemyCost)
    {
        gameManager.enemyCostText.text = enemyCost.ToString();
    }
}
