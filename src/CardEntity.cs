/*
 * Asset holding one card's base stats and sprite, loaded by CardModel by id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CardEntity", menuName = "Create CardEntity")]
public class CardEntity : ScriptableObject
{
    public int cardId;
    public string name;
    public int cost;
    public int power;
    public int defence;
    public Sprite cardImage;
}
