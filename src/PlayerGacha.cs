/*
 * Plain record of a gacha entry with its status and ship id.
 */
using UnityEngine;

public class PlayerGacha
{
    public long id;
    public int status;
    public int shipId;

    public PlayerGacha()
    {

    }
}
