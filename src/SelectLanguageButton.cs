/*
 * Holds a per-button language code and defines no behaviour.
 */
using UnityEngine;

public class SelectLanguageButton : MonoBehaviour {

	public string languageCode = string.Empty;

}
