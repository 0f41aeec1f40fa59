/*
 * Two sort-related enums, each starting at None = 0.
 */
using UnityEngine;

public class ItemSort
{
    public enum Controller
    {
        None = 0,
        ShipyardInventory = 1,
        Storage = 2,
        Powerup = 3,
    }

    public enum Type
    {
        None = 0,
        Level = 1,
        Rarity = 2,
    }
}
