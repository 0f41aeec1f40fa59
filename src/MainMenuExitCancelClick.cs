using UnityEngine;

// attach this script onto any gameobject that you wish to make a main menu back button clickable

public class MainMenuExitCancelClick : MonoBehaviour
{
	/// <summary>
	/// Private and parameterless, so it runs only when called by name, such as through a message;
	/// passing true asks CloseSubMenu for its alternate close path.
	/// </summary>
	void OnClick()
	{
		// closes any open main menu submenus
		MainMenuController.current.CloseSubMenu (true);
	}
}
