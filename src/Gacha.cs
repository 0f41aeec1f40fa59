/*
 * An Item subtype that adds no members and inherits all of Item's loading.
 */
using SimpleJSON;
using UnityEngine;

public class Gacha : Item
{
}
