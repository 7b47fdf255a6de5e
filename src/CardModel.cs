/*
 * Runtime copy of a card's stats, read from the CardEntity asset at Resources path
 * CardEntityList/Card plus the id; id 3 loads CardEntityList/Card3.
 */
using UnityEngine;

public class CardModel
{
    public int cardId;
    public string name;
    public int cost;
    public int power;
    public int defence;
    public Sprite cardImage;

    public CardModel(int cardID)
    {
        // Fields are copied, so later changes to this model leave the asset untouched.
        var cardEntity = Resources.Load<CardEntity>("CardEntityList/Card" + cardID);
        cardId = cardEntity.cardId;
        name = cardEntity.name;
        cost = cardEntity.cost;
        power = cardEntity.power;
        defence = cardEntity.defence;
        cardImage = cardEntity.cardImage;
    }
}
