/*
 * Relays a click to GachaController.current, opening the gacha configured by this component's
 * public fields.
 */
using UnityEngine;

public class GachaButtonClick : MonoBehaviour
{
    public GachaController.GachaType gachaType;
    public GachaController.GachaID gachaID;
    public int quantity;
    public void OnClick()
    {
        GachaController.current.OpenGacha(gachaType, gachaID, quantity);
    }
}
