/*
 * When a main menu controller exists, shows or hides the resources panel according to
 * showResourcePanel, then opens the configured sub-menu with its music track and hides the main
 * menu.
 */
using UnityEngine;

public class ShowSubMenuButtonClick : MonoBehaviour {
	public GameObject target_sub_menu;
	public string target_sub_menu_name;
	public string music_track;
	public bool showResourcePanel = true;

	public void OnClick() 
	{
		if(!MainMenuController.current) return;
		if(showResourcePanel)
		{
			ResourcesPanel.current.Show();
		}else{
			ResourcesPanel.current.Hide();
		}
		MainMenuController.current.ShowSubMenu(target_sub_menu, target_sub_menu_name,music_track);
		MainMenuController.current.HideMainMenu();
	}
}
