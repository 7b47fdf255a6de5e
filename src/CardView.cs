/*
 * Writes a CardModel's name, sprite, cost, power and defence into UI elements assigned in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CardView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI costText;
    [SerializeField]
    private TextMeshProUGUI nameText;
    [SerializeField]
    private TextMeshProUGUI powerText;
    [SerializeField]
    private TextMeshProUGUI defenceText;
    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private GameObject hidePanel;

    public void Show(CardModel cardModel)
    {
        nameText.text = cardModel.name;
        iconImage.sprite = cardModel.cardImage;
        // Numbers are shown with ToString, so a cost of 2 displays as 2.
        costText.text = cardModel.cost.ToString();
        powerText.text = cardModel.power.ToString();
        // Show only writes values and can be called again to refresh the card after its model
        // changes.
        defenceText.text = cardModel.defence.ToString();
    }
}
