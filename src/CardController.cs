/*
 * Gathers a card's view, model and movement on one object; Init builds the model from an id and
 * displays it.
 */
using UnityEngine;

public class CardController : MonoBehaviour
{
    public CardView view;
    public CardModel model;

    public CardMovement movement;

    void Awake()
    {
        // Must run before Init, which uses view.
        view = GetComponent<CardView>();
        movement = GetComponent<CardMovement>();
    }

    public void Init(int cardID)
    {
        model = new CardModel(cardID);
        view.Show(model);
    }
}
