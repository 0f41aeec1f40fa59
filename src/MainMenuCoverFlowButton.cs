using UnityEngine;
using UnityEngine.UI;

// attach this script onto any gameobject that you wish to make a main menu cover flow clickable button

public class MainMenuCoverFlowButton : MonoBehaviour
{
	/// <summary>
	/// The inspector stores the selected value per object, so inserting or reordering members can
	/// shift what existing buttons do.
	/// </summary>
	public enum ButtonType {Null, ShopDevelopItem, ShopHireCrew, ShopBounty, ShopMisc, StorageParts, StorageCrew, ResearchBase, ResearchEquipment, ExploreCampaign, ExploreSortie}
	public ButtonType buttonType;
	
	public void OnClick()
	{
		// play general click sfx
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		
		// run function depending on enum type selected in inspector
		switch (buttonType)
		{
			// ShopDevelopItem, ShopHireCrew, ShopBounty, ResearchEquipment and Null only play the
			// click sound.
			case ButtonType.ShopDevelopItem:
				break;
				
			case ButtonType.ShopHireCrew:
				break;

			case ButtonType.ShopMisc:
				ShopPopupController.ShowBuyMoreExploreFuel();
				break;
			case ButtonType.StorageParts:
				// load storage panel and enable parts panel
				StorageController.current.OpenStoragePanel(StorageController.StorageType.Parts);
				break;
				
			case ButtonType.StorageCrew:
				// load storage panel and enable crew panel
				StorageController.current.OpenStoragePanel(StorageController.StorageType.Crew);
				break;
				
			case ButtonType.ResearchBase:
				// load research panel and enable base panel
				StorageController.current.OpenResearchPanel();
				break;
				
			case ButtonType.ExploreCampaign:
				// load explore area
				SceneLoaderController.CallSceneLoader("explore_area", "OpenSceneButton");
				break;
				
			case ButtonType.ExploreSortie:
				// load explore area
				if(GameState.me.tutorial == 1)
				{
					TutorialController.StartCombatTutorial();
				}
				else
				{
					SceneLoaderController.CallSceneLoader("explore_combined", "OpenSceneButton");
				}
								
				break;
		}		
	}
	
}
