using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header counters for credits, mineral, gas and premium currency. The last panel to wake becomes
/// current.
/// </summary>
public class ResourcesPanel : MonoBehaviour {

	public static ResourcesPanel current;

	public GameObject unobtainiumPanel;
	public GameObject creditsPanel;
	public GameObject mineralPanel;
	public GameObject gasPanel;

	// ingame currency
	public Text creditsText;
	public Text creditsCapacityText;
	// max label in panel area
	public Text creditsMaxLabel;

	// mineralss
	public Text mineralText;
	public Text mineralCapacityText;
	// max label in panel area
	public Text mineralMaxLabel;

	// gas
	public Text gasText;
	public Text gasCapacityText;
	// max label in panel area
	public Text gasMaxLabel;

	// premium currency
	public Text unobtainiumText;

	// capacity bars
	public Image creditFillImage;
	public Image mineralFillImage;
	public Image gasFillImage;

	private GameObject thisGameObject;

	// first load skips Tween and sets display immediately
	private bool creditsFirstLoad = false;
	private bool mineralFirstLoad = false;
	private bool gasFirstLoad = false;
	private bool unobtainiumFirstLoad = false;

	// keep an invisible game object that holds the tweener. Tween cannot
	// be on the same object as the text display or you'll get an error.
	private GameObject creditValTweenHolder;
	private GameObject mineralValTweenHolder;
	private GameObject gasValTweenHolder;
	private GameObject unobtainiumValTweenHolder;

	/// <summary>
	/// -1 means no value has been shown yet. This is also the start value of the first animation,
	/// which runs only after the first-load display is done.
	/// </summary>
	private int targetCredits = -1;
	private int targetMineral = -1;
	private int targetGas = -1;
	private int targetUnobtainium = -1;
	
	void Awake() {

		current = this;
		this.thisGameObject = this.gameObject;
		UpdateUITranslations();
		
		// One hidden holder per counter, each later parented under its text by AnimateValue.
		this.creditValTweenHolder = new GameObject();
		this.mineralValTweenHolder = new GameObject();
		this.gasValTweenHolder = new GameObject();
		this.unobtainiumValTweenHolder = new GameObject();
	}

	public void UpdateAllDisplay() {
		UpdateIngameCurrencyDisplay();
		UpdateIngameCurrencyCapacityDisplay();

		UpdateMineralDisplay();
		UpdateMineralCapacityDisplay();

		UpdateGasDisplay();
		UpdateGasCapacityDisplay();

		UpdatePremiumCurrencyDisplay();
	}

	/// <summary>
	/// The fill is the stored amount divided by capacity, for example 250 / 1000 gives 0.25. A
	/// capacity of 0 gives infinity or NaN.
	/// </summary>
	private void UpdateIngameCurrencyBar() {
		if (this.creditFillImage == null) {
			// this resource bar was not initialized yet
			return;
		}

		float newFill = (float)GameState.me.credits / (float)GameState.me.creditsCapacity;
		creditFillImage.fillAmount = newFill;
	}
	private void UpdateMineralBar() {
		if (this.mineralFillImage == null) {
			// this resource bar was not initialized yet
			return;
		}

		float newFill = (float)GameState.me.mineral / (float)GameState.me.mineralCapacity;
		mineralFillImage.fillAmount = newFill;
	}
	private void UpdateGasBar() {
		if (this.gasFillImage == null) {
			// this resource bar was not initialized yet
			return;
		}
		
		float newFill = (float)GameState.me.gas / (float)GameState.me.gasCapacity;
		gasFillImage.fillAmount = newFill;
	}

	/**
	 * Ingame Currency
	 */
	public void UpdateIngameCurrencyCapacityDisplay() {
		if (this.creditsCapacityText != null) {
			this.creditsCapacityText.text = string.Format("{0:n0}", GameState.me.creditsCapacity);
			UpdateIngameCurrencyBar();
		}
	}
	
	/**
	 * Mineral 
	 */
	public void UpdateMineralCapacityDisplay() {
		if (this.mineralCapacityText != null) {
			this.mineralCapacityText.text = string.Format("{0:n0}", GameState.me.mineralCapacity);
			UpdateMineralBar();
		}
	}
	
	/**
	 * Gas
	 */
	public void UpdateGasCapacityDisplay() {
		if (this.gasCapacityText != null) {
			this.gasCapacityText.text = string.Format("{0:n0}", GameState.me.gasCapacity);
			UpdateGasBar();
		}
	}
	
	/**
	 * Ingame Currency
	 */
	public void UpdateIngameCurrencyDisplay(int new_amount = 0) {
		if (!this.creditsText) {
			return;
		}
		
		// A call that asks for the current target again is dropped, so a running tween is not
		// restarted.
		if (new_amount == 0) {
			new_amount = GameState.me.credits;
		}
		if (this.targetCredits == new_amount) {
			// There's a tween in progress already to reach this target
			// Ignore the target val to avoid interrupting the current tween
			return;
		}

		int currentVal = this.targetCredits;
		this.targetCredits = new_amount;
		UpdateIngameCurrencyBar();

		// The first update writes the number directly. Later updates count up or down from the
		// previous target over 1.5 seconds.
		if (!this.creditsFirstLoad) {
			this.creditsText.text = string.Format("{0:n0}", new_amount);
			this.creditsFirstLoad = true;
			return;
		}

		AnimateValue(this.creditValTweenHolder, this.creditsText, currentVal, new_amount);
		AnimateScale(this.creditsText);
	}

	private void AnimateValue(GameObject tweenObj, Text textField, int currentVal, int newVal, float duration = 1.5f) {
		// The name marks a holder as already set up, so the tween component is added and parented
		// only once.
		if (tweenObj.name != "valueToTempTweenHolder") {
			tweenObj.name = "valueToTempTweenHolder";
			tweenObj.AddComponent<TextFieldValueTween>();
			tweenObj.transform.SetParent(textField.transform, false);
		}
		
		TextFieldValueTween valueTween = tweenObj.GetComponent<TextFieldValueTween>();
		valueTween.SetValueTo(textField, tweenObj, currentVal, newVal, duration);
	}

	private void AnimateScale(Text textField) {
		// The text pops slightly, wider than it is tall, then eases back to normal size over one
		// second.
		textField.transform.localScale = new Vector3(1.2f, 1.1f, 1);
		iTween.ScaleTo(textField.gameObject, iTween.Hash("name", "scaleto", "scale", new Vector3(1, 1, 1), "time", 1f, "delay", 0, "easetype", iTween.EaseType.easeInBack, "looptype", iTween.LoopType.none));
	}

	/**
	 * Premium Currency
	 */
	public void UpdatePremiumCurrencyDisplay() {
		UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
	}

	public void UpdatePremiumCurrencyDisplay(int new_amount) {
		if (!this.unobtainiumText) {
			return;
		}

		if (this.targetUnobtainium == new_amount) {
			// There's a tween in progress already to reach this target
			// Ignore the target val to avoid interrupting the current tween
			return;
		}
		else if (new_amount == 0) {
			new_amount = GameState.me.unobtanium;
		}

		int currentVal = this.targetUnobtainium;
		this.targetUnobtainium = new_amount;

		// Premium currency has no capacity bar, so nothing is filled here.
		if (!this.unobtainiumFirstLoad) {
			this.unobtainiumText.text = string.Format("{0:n0}", new_amount);
			this.unobtainiumFirstLoad = true;
			return;
		}

		AnimateValue(this.unobtainiumValTweenHolder, this.unobtainiumText, currentVal, new_amount);
		AnimateScale(this.unobtainiumText);
	}

	public void UpdateMineralDisplay() {
		UpdateMineralDisplay(GameState.me.mineral);
	}

	public void UpdateMineralDisplay(int new_amount) {
		if (!this.mineralText) {
			return;
		}

		if (this.targetMineral == new_amount) {
			// There's a tween in progress already to reach this target
			// Ignore the target val to avoid interrupting the current tween
			return;
		}
		else if (new_amount == 0) {
			new_amount = GameState.me.mineral;
		}

		int currentVal = this.targetMineral;
		this.targetMineral = new_amount;
		UpdateMineralBar();
		
		if (!this.mineralFirstLoad) {
			this.mineralText.text = string.Format("{0:n0}", new_amount);
			this.mineralFirstLoad = true;
			return;
		}
		
		AnimateValue(this.mineralValTweenHolder, this.mineralText, currentVal, new_amount);
		AnimateScale(this.mineralText);
	}

	public void UpdateGasDisplay() {
		UpdateGasDisplay(GameState.me.gas);
	}

	public void UpdateGasDisplay(int new_amount) {
		if (!this.gasText) {
			return;
		}

		if (this.targetGas == new_amount) {
			// There's a tween in progress already to reach this target
			// Ignore the target val to avoid interrupting the current tween
			return;
		}
		else if (new_amount == 0) {
			new_amount = GameState.me.gas;
		}

		int currentVal = this.targetGas;
		this.targetGas = new_amount;
		UpdateGasBar();
		
		if (!this.gasFirstLoad) {
			this.gasText.text = string.Format("{0:n0}", new_amount);
			this.gasFirstLoad = true;
			return;
		}
		
		AnimateValue(this.gasValTweenHolder, this.gasText, currentVal, new_amount);
		AnimateScale(this.gasText);
	}

	public void Hide() {
		thisGameObject.SetActive(false);
	}

	public void Show() {
		if (this.thisGameObject == null) {
			return;
		}

		this.thisGameObject.SetActive(true);
	}

	/**
	 * Shows a individual resource panel
	 **/
	public void ShowCreditsPanel() {
		if (this.creditsPanel != null) {
			this.creditsPanel.SetActive(true);
		}
	}

	public void ShowMineralPanel() {
		if (this.mineralPanel != null) {
			this.mineralPanel.SetActive(true);
		}
	}

	public void ShowGasPanel() {
		if (this.gasPanel != null) {
			this.gasPanel.SetActive(true);
		}
	}

	public void ShowUnobtainiumPanel() {
		if (this.unobtainiumPanel != null) {
			this.unobtainiumPanel.SetActive(true);
		}
	}

	public void HideAllResources() {
		if (!this.thisGameObject) {
			// something wrong with this init. This method should only be
			// called from instance
			return;
		}

		if (this.unobtainiumPanel != null) { this.unobtainiumPanel.SetActive(false); }
		if (this.creditsPanel != null) { this.creditsPanel.SetActive(false); }
		if (this.mineralPanel != null) { this.mineralPanel.SetActive(false); }
		if (this.gasPanel != null) { this.gasPanel.SetActive(false); }
	}

	public void ShowAllResources() {
		if (this.thisGameObject == null) {
			// something wrong with this init. This method should only be
			// called from instance
			return;
		}

		ShowUnobtainiumPanel();
		ShowCreditsPanel();
		if (this.mineralPanel != null) { this.mineralPanel.SetActive(true); }
		if (this.gasPanel != null) { this.gasPanel.SetActive(true); }
	}

	public void ShowPurchasePanel() {
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		IAPManager.Show();
	}

	public void UpdateUITranslations()
	{
		try
		{
			// The label falls back to "max" when the key is missing, and a colon is added after
			// it.
			creditsMaxLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max") + ":";
			mineralMaxLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max") + ":";
			gasMaxLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max") + ":";
		}  
		catch (System.Exception ex)
		{
			// errors with loading translations packages
			Debug.LogWarning(ex);
		}
	}
}
