/*
 * Toggles game sound from a button whose localized label records the current state; the label
 * reads ON when either the music or the effects volume is above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreloadSoundToggleButton : MonoBehaviour {
    public GameObject textDisplayContainer;
    public Text thisButtonText;    

    private void Start(){
        textDisplayContainer.SetActive(false);
        UpdateButton();
    }
    
    private void UpdateButton(){
        if (AudioManager.current.bgm_volume > 0 || AudioManager.current.sfx_volume > 0){
            thisButtonText.text = LocalizationPackage.Language.Get("ON", "General");
        }
        else{
            thisButtonText.text = LocalizationPackage.Language.Get("OFF", "General");
        }
    }

    public void OnClick(){
        // The state is read back from the label text, so this only works while the label matches
        // the localized ON string.
        if (thisButtonText.text == LocalizationPackage.Language.Get("ON", "General")){
            //TURN SOUNDS OFF
            AudioManager.current.bgm_volume = 0;
            AudioManager.current.sfx_volume = 0;
            // The text container, hidden at start, is shown once sound is turned off and is not
            // hidden again here.
            textDisplayContainer.SetActive(true);
            UpdateButton();
            
        }
        else{
            //TURN SOUNDS ON
            AudioManager.current.bgm_volume = 0.3f;
            AudioManager.current.sfx_volume = 1;
            UpdateButton();
        }
    }   
}
