/*
 * Plain record of a player's counts in one area, with its area config.
 */
using UnityEngine;

public class PlayerArea
{
    public long id;
    public long userId;
    public int areaId;
    public int unlockLevel;
    public int clearCount;
    public int totalCount;

    public Area area;

    public PlayerArea()
    {

    }
}
