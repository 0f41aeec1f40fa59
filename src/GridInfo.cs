/*
 * Component carrying a grid cell's row, column and team flag.
 */
using UnityEngine;

public class GridInfo : MonoBehaviour {
	public bool isTeam;
	public int row;
	public int col;
}
