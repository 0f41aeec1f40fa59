/*
 * Plain pair of an item id and a rarity, with no logic.
 */
using UnityEngine;

public class PlayerItemUnlock
{
    public int itemId;
    public int rarity;

    public PlayerItemUnlock()
    {

    }

}
