/*
 * Holds the name text, difficulty stars and rating image that ObjectivesController fills for each
 * mission row.
 */
using UnityEngine;
using UnityEngine.UI;


public class ObjectivesMissionPanel : MonoBehaviour {

    public Text nameText;
    public Image[] difficultyStarImages;
    public Image ratingImage;

}
