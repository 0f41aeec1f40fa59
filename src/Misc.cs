/*
 * An Item subtype whose init only runs Item.init.
 */
using SimpleJSON;
using UnityEngine;

public class Misc : Item
{

    public void init(JSONNode json)
    {
        base.init(json);
    }
}
