// Stand-in for the Calbevia portal SDK (sign-in, purchase and promo-code portal): nobody is signed in; the portal closes at once, unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GnDisplayMode { Portrait, Landscape }

public enum GnLanguageId { EN, JA, ZH_TW, ZH_CN, ES, ID }

public class CalbeviaUser
{
    public long id;
    public string name;
    public string email;
    public bool emailVerified;
}

public class Calbevia : MonoBehaviour
{
    static Calbevia instance;

    // One portal object that lives across scenes, made when first asked for.
    public static Calbevia Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("Calbevia");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<Calbevia>();
                instance.calbeviaCanvas = new GameObject("CalbeviaCanvas");
                instance.calbeviaCanvas.transform.SetParent(go.transform);
                instance.calbeviaCanvas.SetActive(false);
            }
            return instance;
        }
    }

    public GameObject calbeviaCanvas;
    public Action OnLoginFunc, OnCloseFunc, OnRetrieveServerData, OnCalbeviaFBLoginFunc, OnUserNotFoundErrorFunc;
    public Action<int, string> OnPurchaseFunc, OnClaimPromoCodeFunc, OnClaimRewardFunc;
    public Action<int> OnNotifyCountUpdateFunc;

    public int gameId;
    public string enPremiumCurrency, jpPremiumCurrency, zhTwPremiumCurrency, zhCnPremiumCurrency, esPremiumCurrency, idPremiumCurrency;
    public string signupPremiumCurrencyReward;
    public string gameUserId, gameUserName;
    public string token, facebookToken;
    public CalbeviaUser user;          // null: nobody is signed in
    public bool isOpen;
    public GnDisplayMode displayMode;
    public string gameVersion;
    public GnLanguageId locale;
    public List<int> redeemableReward = new List<int>();

    public void Init(GnDisplayMode mode, string version) { displayMode = mode; gameVersion = version; }
    public void UpdateLocale(GnLanguageId id) { locale = id; }
    public void SetRedeemableReward(List<int> rewards) { redeemableReward = rewards; }

    // Nobody signs in to the portal here: it is shown and closed by the user at once (no login, no purchase).
    public void Open()
    {
        isOpen = true;
        calbeviaCanvas.SetActive(true);
        Close();
    }

    public void Close()
    {
        isOpen = false;
        calbeviaCanvas.SetActive(false);
        // The close callback is only called while the object that set it is still alive.
        if (OnCloseFunc != null && !(OnCloseFunc.Target is UnityEngine.Object && (UnityEngine.Object)OnCloseFunc.Target == null))
            OnCloseFunc();
    }
}
