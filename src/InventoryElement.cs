/*
 * Shows an item count and image in an inventory slot. The label updates on every change, and an
 * animation plays on increases and direct sets.
 */
using JalroRen.Graphics;
using JalroRen.UI;
using UnityEngine;
using UnityEngine.UI;

public class InventoryElement : MonoBehaviour
{
    [SerializeField] private Text amountText = null;
    [SerializeField] private Image image = null;
    [SerializeField] private Animation animation = null;



    private int amount = 0;

    public void IncreaseAmount(int number = 0)
    {
        // A number of 0 or less adds one. For example, IncreaseAmount(3) adds 3 and
        // IncreaseAmount(-2) adds 1.
        if (number > 0)
        {
            amount += number;
        }
        else
        {
            amount++;
        }

        UpdateText();
        Animate();
    }

    public void DecreaseAmount(int number = 0)
    {
        if (number > 0)
        {
            amount -= number;
        }
        else
        {
            amount--;
        }

        // Decreases stop at zero and do not animate. SetAmount has no such floor.
        if (amount < 0)
        {
            amount = 0;
        }
        UpdateText();
    }

    public void SetAmount(int number)
    {
        amount = number;
        UpdateText();
        Animate();
    }

    private void UpdateText()
    {
        amountText.text = amount.ToString();
    }

    private void Animate()
    {
        animation.Play();
    }

    public void SetImage(Sprite sprite)
    {
        image.sprite = sprite;
    }
}
