/*
 * Runs the garage screen, where the player steps through one row of purchasable items and
 * vehicles, spins a 3D preview of the shown vehicle, buys vehicles or items and picks the vehicle
 * to drive. One signed index, m_currentItemIdx, drives it all: 0 and up are vehicles, and negative
 * values are items decoded as itemId = -index - 1. OnDisplay or DisplayItemImmediatly sets the
 * index, and RefreshPanel derives the mode and m_objectId from it and calls DisplayCar or
 * DisplayItem. The navigation, buy and ad handlers change the index or saved data and then call
 * RefreshPanel again.
 */
using UnityEngine;
using System.Collections;



public class CEGaragePanel : Singleton<CEGaragePanel>
{
    [SerializeField] private UIButton m_backButton;

    [SerializeField] private UIStateToggleBtn m_previousButton;
    [SerializeField] private UIStateToggleBtn m_nextButton;

    /// <summary>
    /// Shows whether the displayed vehicle is the selected one (state 1) or not (state 0); it only
    /// gets a handler while an owned vehicle is shown.
    /// </summary>
    [SerializeField] private UIStateToggleBtn m_selectedToggleButton;
    [SerializeField] private UIButton m_selectButton;
    [SerializeField] private SpriteText m_selectedText;


    [SerializeField] private SpriteText m_vehicleNameText;
    [SerializeField] private SpriteText m_priceText;
    [SerializeField] private UIButton m_moneySymbolButton;


    /// <summary>
    /// One bar per characteristic; bar i reads characteristics[i], so every vehicle needs at least
    /// as many characteristics as there are bars.
    /// </summary>
    [SerializeField] private UIProgressBar[] m_charactericBars;
    [SerializeField] private UIButton[] m_itemsButton;

    [SerializeField] private UIButton m_buyButton;
    /// <summary>
    /// Index passed to CESoundManager.PlaySound when a purchase goes through.
    /// </summary>
    [SerializeField] private int m_buySoundIdx;

    [SerializeField] private Camera m_garageCamera;

    /// <summary>
    /// Height and starting angle are passed unchanged to the vehicle loader for each preview it
    /// builds.
    /// </summary>
    [SerializeField] private float m_vehicleHeight = 6.5f;

    [SerializeField] private string m_moneySymbolText = "$";

    /// <summary>
    /// Preview spin in degrees per second, scaled by Time.smoothDeltaTime in Update.
    /// </summary>
    [SerializeField] private float m_vehiclePreviewRotationSpeed = 60f;
    [SerializeField] private float m_beginningAngle = 155f;


    /// <summary>
    /// Signed position in the garage row: 0 and up is a vehicle index, -1 is item 0, -2 is item 1,
    /// down to -GetItemsCnt() for the last item.
    /// </summary>
    private int m_currentItemIdx;
    private Transform m_currentVehiclePreview;

    /// <summary>
    /// Characteristics of the last and of the first buyable vehicle, cached on the first display
    /// and used as the top and bottom of every bar's scale.
    /// </summary>
    private float[] m_maxCharateristics;
    private float[] m_minCharateristics;

    /// <summary>
    /// True in vehicle mode; RefreshPanel sets it from the sign of m_currentItemIdx, and
    /// OnBuyButtonClick reads it to choose what is bought.
    /// </summary>
    private bool m_isDisplayingVehicles;

    /// <summary>
    /// Static, so it is shared by every instance; the next OnDisplay opens on item m_objectId
    /// instead of the selected vehicle and then clears it.
    /// </summary>
    public static bool s_displayItemNextTime = false;
    /// <summary>
    /// Item id used in item mode; it starts at -1, which OnDisplay turns into item 0.
    /// </summary>
    private int m_objectId = -1;


    /// <summary>
    /// Optional and null-checked at every use, so the panel also works without an ad button.
    /// </summary>
    [SerializeField] private UIButton m_watchAdsButton;



    /// <summary>
    /// Hooks the back, buy and optional ad buttons and keeps the garage camera off until OnDisplay
    /// turns it on.
    /// </summary>
    public override void InitializeComponent()
    {
        m_backButton.SetValueChangedDelegate(OnBackClick);
        m_buyButton.SetValueChangedDelegate(OnBuyButtonClick);
        if (m_watchAdsButton != null)
        {
            m_watchAdsButton.SetValueChangedDelegate(OnWatchAdsClick);
        }
        m_garageCamera.enabled = false;
    }

    /// <summary>
    /// Drops every serialized UI reference; both arrays are emptied before being set to null.
    /// </summary>
    void OnDestroy()
    {
        m_backButton = null;
        m_previousButton = null;
        m_nextButton = null;
        m_selectButton = null;
        m_selectedToggleButton = null;
        m_buyButton = null;
        m_garageCamera = null;
        m_selectButton = null;
        m_selectedText = null;
        m_vehicleNameText = null;
        m_priceText = null;

        if (m_charactericBars != null)
        {
            for (int i = 0; i < m_charactericBars.Length; ++i)
            {
                m_charactericBars[i] = null;
            }
            m_charactericBars = null;
        }

        m_moneySymbolButton = null;

        if (m_itemsButton != null)
        {
            System.Array.Clear(m_itemsButton, 0, m_itemsButton.Length);
            m_itemsButton = null;
        }
    }

    

    /// <summary>
    /// Transform.Rotate uses local space by default, so the preview spins around its own up axis.
    /// </summary>
    public void Update()
    {
        if (m_currentVehiclePreview != null)
        {
            m_currentVehiclePreview.Rotate(Vector3.up, m_vehiclePreviewRotationSpeed * Time.smoothDeltaTime);
        }
    }

    /// <summary>
    /// Only records the request; nothing changes on screen until the next OnDisplay reads the flag
    /// and the id.
    /// </summary>
    public void PrepareToDisplayItem(int itemId)
    {
        s_displayItemNextTime = true;
        m_objectId = itemId;
    }

    /// <summary>
    /// Encodes the id as a negative index, so item 2 becomes -3, which RefreshPanel decodes back to
    /// 2.
    /// </summary>
    public void DisplayItemImmediatly(int itemId)
    {
        m_objectId = itemId;
        m_isDisplayingVehicles = false;
        m_currentItemIdx = -m_objectId - 1;
        RefreshPanel();
    }

    public void OnDisplay()
    {
        Singleton<Analytics>.Instance.RegisterPageView("Garage");


        // Computed once per panel instance: the last buyable vehicle gives the maxima and vehicle
        // 0 the minima.
        if (m_maxCharateristics == null)
        {
            m_maxCharateristics = Singleton<CEGameManager>.Instance.GetBuyableVehicle(Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1).characteristics;
            m_minCharateristics = Singleton<CEGameManager>.Instance.GetBuyableVehicle(0).characteristics;
        }



        m_garageCamera.enabled = true;
        if (s_displayItemNextTime)
        {
            m_isDisplayingVehicles = false;
            // A negative id, such as the starting -1, falls back to item 0.
            if (m_objectId < 0)
            {
                m_objectId = 0;
            }
            m_currentItemIdx = -m_objectId - 1;
        }
        else
        {
            // Without a pending item request, the garage opens on the vehicle the player has
            // selected.
            m_currentItemIdx = CEOptionsManager.GetSelectedVehicle();
            m_isDisplayingVehicles = true;
        }
        RefreshPanel();
        // Cleared only after the refresh, so a request applies to a single opening.
        s_displayItemNextTime = false;
    }

    /// <summary>
    /// Updates the arrows, then chooses the mode from the index sign; for index -3 it sets
    /// m_objectId to 2, removes the vehicle preview and bars, and shows item 2.
    /// </summary>
    private void RefreshPanel()
    {
        CheckNavigationButtonState();


        if (m_currentItemIdx < 0)
        {
            m_isDisplayingVehicles = false;
            m_objectId = -m_currentItemIdx - 1;
        }
        else
        {
            m_isDisplayingVehicles = true;
        }


        if (m_isDisplayingVehicles)
        {
            // HideItem shows the vehicle-mode controls again, and DisplayCar then decides which of
            // them stay visible.
            HideItem(m_objectId);
            DisplayCar();
        }
        else
        {
            HideCar();
            DisplayItem(m_objectId);
        }
    }

    private void DisplayCar()
    {
        CEGameManager.BuyableVehicle vehicle = Singleton<CEGameManager>.Instance.GetBuyableVehicle(m_currentItemIdx);
  
        // Any earlier preview is destroyed before the loader fills m_currentVehiclePreview again.
        if (m_currentVehiclePreview != null)
        {
            GameObject.Destroy(m_currentVehiclePreview.gameObject);
            m_currentVehiclePreview = null;
        }
        LoadCarPreview(vehicle);

        int i;
        float value;
        for (i = 0; i < m_charactericBars.Length; ++i)
        {
            // Scales the value between the cached first and last vehicles, then maps 0..1 onto
            // 0.1..0.98; for example 5 with minimum 2 and maximum 8 gives 0.5 and a bar value of
            // 0.54.
            value = (vehicle.characteristics[i] - m_minCharateristics[i]) / (m_maxCharateristics[i] - m_minCharateristics[i]);
            m_charactericBars[i].Hide(false);
            m_charactericBars[i].Value = value * 0.88f + 0.1f;
            m_charactericBars[i].Value = value * 0.88f + 0.1f;
        }
        m_vehicleNameText.Text = vehicle.vehicleName;

        // Ownership decides most of what follows: whether a price is shown, buy versus select
        // controls, and whether the toggle gets a handler.
        bool isVehicleAvailable = CEOptionsManager.IsVehicleAvailable(m_currentItemIdx);

        // A price appears only for a vehicle that costs something and is not yet owned; an owned
        // or free vehicle shows no price and no money symbol.
        if (vehicle.moneyToBuy > 0f)
        {
            if (isVehicleAvailable)
            {
                m_priceText.Text = string.Empty;
                m_moneySymbolButton.Hide(true);
            }
            else
            {
                if (!string.IsNullOrEmpty(m_moneySymbolText))
                {
                    // With the default symbol, a price of 1500 reads 1500 $.
                    m_priceText.Text = vehicle.moneyToBuy + " " + m_moneySymbolText;
                }
                else
                {
                    m_priceText.Text = vehicle.moneyToBuy.ToString();
                }
                m_moneySymbolButton.Hide(false);
            }
        }
        else
        {
            m_priceText.Text = string.Empty;
            m_moneySymbolButton.Hide(true);
        }

        // The toggle's handler is removed before the state changes below and put back only for
        // owned vehicles, so the toggle of a locked vehicle has none.
        m_selectedToggleButton.SetValueChangedDelegate(null);
        m_buyButton.Color = Color.white;
        m_buyButton.spriteText.Color = Color.white;
        if (isVehicleAvailable)
        {
            m_buyButton.Hide(true);
            m_selectedText.Hide(false);
            m_selectButton.Hide(false);
            m_selectButton.spriteText.SetColor(Color.white);
            m_selectedToggleButton.Hide(false);
        }
        else
        {
            // Under the order rule, the button is greyed while the previous vehicle is not owned;
            // Mathf.Max keeps index 0 for the first vehicle, so vehicle 0 is checked against
            // itself. The grey is only a look, and OnBuyButtonClick repeats the check.
            bool mustBuyVehiclesInOrder = Singleton<CEGameManager>.Instance.m_mustBuyVehiclesInOrder;

            if (mustBuyVehiclesInOrder && !CEOptionsManager.IsVehicleAvailable(Mathf.Max(0, m_currentItemIdx - 1)))
            {
                m_buyButton.Color = Color.grey;
                m_buyButton.spriteText.Color = Color.grey;
            }
            else
            {
                m_buyButton.Color = Color.white;
                m_buyButton.spriteText.Color = Color.white;
            }

            m_selectedText.Hide(true);
            m_selectButton.Hide(true);
            m_selectedToggleButton.Hide(true);
        }


        // Ads are offered only for items, so the button is hidden in vehicle mode.
        if (m_watchAdsButton != null)
        {
            m_watchAdsButton.gameObject.SetActive(false);
        }


        // State 1 marks the vehicle that CEOptionsManager holds as selected.
        if (CEOptionsManager.GetSelectedVehicle() == m_currentItemIdx)
        {
            m_selectedToggleButton.SetToggleState(1);
        }
        else
        {
            m_selectedToggleButton.SetToggleState(0);
        }
        if (isVehicleAvailable)
        {
            m_selectedToggleButton.SetValueChangedDelegate(OnSelectedToggleButtonClick);
        }
       
        m_selectButton.SetValueChangedDelegate(OnSelectClick);
    }

    /// <summary>
    /// Removes the preview, hides every bar and clears the name, so item mode shows no vehicle
    /// data.
    /// </summary>
    private void HideCar()
    {
        if (m_currentVehiclePreview != null)
        {
            GameObject.Destroy(m_currentVehiclePreview.gameObject);
            m_currentVehiclePreview = null;
        }


        for (int i = 0; i < m_charactericBars.Length; ++i)
        {
            m_charactericBars[i].Hide(true);
        }

        m_vehicleNameText.Text = string.Empty;
    }

    private void DisplayItem(int itemId)
    {
        // The price comes from the level info of the last unlocked level, or from its plus version
        // in game plus mode; OnBuyButtonClick reads it the same way.
        float price = 0f;
        if (CEGameManager.IsInGamePlusMode())
        {
            price = Singleton<CEGameManager>.Instance.GetLevelInfoPlus(CEGameManager.GetLastUnlockedLevel()).itemsPrices[itemId];
        }
        else
        {
            price = Singleton<CEGameManager>.Instance.GetLevelInfo(CEGameManager.GetLastUnlockedLevel()).itemsPrices[itemId];
        }
        CEGameManager.PurchasableItemInfo itemInfo = Singleton<CEGameManager>.Instance.m_itemsInfo[itemId];

        m_vehicleNameText.Text = itemInfo.name;
        if (!string.IsNullOrEmpty(m_moneySymbolText))
        {
            m_priceText.Text = price + " " + m_moneySymbolText;
        }
        else
        {
            m_priceText.Text = price.ToString();
        }
        m_moneySymbolButton.Hide(false);


        // item cnt
        HideAllItemButtons();
        // Only the shown item's button stays visible, labelled with the owned count over the
        // maximum, for example 2/5.
        m_itemsButton[itemId].Hide(false);
        int itemCnt = CEGameManager.GetItemCnt(itemId);
        m_itemsButton[itemId].Text = itemCnt + "/" + itemInfo.maxItems;


        if (m_watchAdsButton != null)
        {
            // A rewarded ad is offered only while the item is below its maximum count.
            if (itemCnt < itemInfo.maxItems)
            {
                m_watchAdsButton.gameObject.SetActive(true);
            }
            else
            {
                m_watchAdsButton.gameObject.SetActive(false);
            }
        }

        // Item mode always shows the buy button and hides the select controls.
        m_buyButton.Hide(false);
        m_selectedText.Hide(true);
        m_selectButton.Hide(true);
        m_selectedToggleButton.Hide(true);
        

       
    }

    private void HideItem(int itemId)
    {        
        // Shows the buy and select controls and hides the money symbol and all item buttons, ready
        // for DisplayCar.
        m_moneySymbolButton.Hide(true);

        HideAllItemButtons();
        m_selectedText.Hide(false);
        m_buyButton.Hide(false);
        m_selectButton.Hide(false);
        m_selectedToggleButton.Hide(false);
    }

    private void LoadCarPreview(CEGameManager.BuyableVehicle vehicle)
    {
        // The preview field is passed by ref, so the loader assigns it; Update, HideCar and OnHide
        // then act on whatever it stored.
        Singleton<CEIVehicleLoader>.Instance.LoadVehiclePreview(vehicle, m_vehicleHeight, ref m_currentVehiclePreview, m_beginningAngle, m_currentItemIdx);
    }

    /// <summary>
    /// The preview is destroyed after 0.1 s and the camera is switched off after 0.08 s, while the
    /// field is cleared at once so Update stops rotating it.
    /// </summary>
    public void OnHide()
    {
        if (m_currentVehiclePreview != null)
        {
            GameObject.Destroy(m_currentVehiclePreview.gameObject, 0.1f);
        }
        m_currentVehiclePreview = null;

        StartCoroutine(EnableCameraDelayed(false, 0.08f));
    }

    private IEnumerator EnableCameraDelayed(bool enableCamera, float delay)
    {
        yield return new WaitForSeconds(delay);
        m_garageCamera.enabled = enableCamera;
    }


    /// <summary>
    /// Each arrow is set to state 1 at its end of the row and to 0 otherwise, with its delegate
    /// detached during the change; the left end is the last item, index -GetItemsCnt().
    /// </summary>
    private void CheckNavigationButtonState()
    {
        m_previousButton.SetValueChangedDelegate(null);
        m_nextButton.SetValueChangedDelegate(null);

        if (m_currentItemIdx == -Singleton<CEGameManager>.Instance.GetItemsCnt())
        {
            m_previousButton.SetToggleState(1);
        }
        else
        {
            m_previousButton.SetToggleState(0);
        }

        // Right end is the last vehicle or the first vehicle that does not appear in the garage
        // (an item's next index is another item, always shown, below -1).
        if (m_currentItemIdx == Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1 ||
            (m_currentItemIdx >= -1 && !Singleton<CEGameManager>.Instance.IsVehicleAppearingInGarage(m_currentItemIdx + 1)))
        {
            m_nextButton.SetToggleState(1);
        }
        else
        {
            m_nextButton.SetToggleState(0);
        }

        m_previousButton.SetValueChangedDelegate(OnPreviousButtonClick);
        m_nextButton.SetValueChangedDelegate(OnNextButtonClick);
    }

    /// <summary>
    /// A press seen with state 0 is refused: it plays the negative click and forces the toggle back
    /// to 1. Otherwise the index steps back by one, never below -GetItemsCnt(), and the panel is
    /// rebuilt.
    /// </summary>
    private void OnPreviousButtonClick(IUIObject uiObject)
    {
        if (m_previousButton.StateNum == 0)
        {
            m_previousButton.SetValueChangedDelegate(null);
            Singleton<CEClickSoundManager>.Instance.PlaySound(false);
            m_previousButton.SetToggleState(1);
            m_previousButton.SetValueChangedDelegate(OnPreviousButtonClick);
        }
        else
        {
            Singleton<CEClickSoundManager>.Instance.PlaySound(true);
            m_currentItemIdx = Mathf.Max(m_currentItemIdx - 1, -Singleton<CEGameManager>.Instance.GetItemsCnt());
            CheckNavigationButtonState();
            RefreshPanel();            
        }
    }

    /// <summary>
    /// Same pattern as OnPreviousButtonClick; the index is clamped only to the last vehicle, so
    /// stopping before vehicles left out of the garage relies on the arrow's state.
    /// </summary>
    private void OnNextButtonClick(IUIObject uiObject)
    {
        if (m_nextButton.StateNum == 0)
        {
            m_nextButton.SetValueChangedDelegate(null);
            Singleton<CEClickSoundManager>.Instance.PlaySound(false);
            m_nextButton.SetToggleState(1);
            m_nextButton.SetValueChangedDelegate(OnNextButtonClick);
        }
        else
        {
            Singleton<CEClickSoundManager>.Instance.PlaySound(true);
            m_currentItemIdx = Mathf.Min(m_currentItemIdx + 1, Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1);
            CheckNavigationButtonState();
            RefreshPanel();
        }
    }

    /// <summary>
    /// Selects the shown vehicle only if it is owned, then sets the toggle to 1 with its handler
    /// detached for the change.
    /// </summary>
    private void OnSelectClick(IUIObject uiObject)
    {
        if (CEOptionsManager.IsVehicleAvailable(m_currentItemIdx))
        {
            Singleton<CEClickSoundManager>.Instance.PlaySound(true);
            CEOptionsManager.SetSelectedVehicle(m_currentItemIdx);
            m_selectedToggleButton.SetValueChangedDelegate(null);
            m_selectedToggleButton.SetToggleState(1);
            m_selectedToggleButton.SetValueChangedDelegate(OnSelectedToggleButtonClick);
        }
        else
        {
            Singleton<CEClickSoundManager>.Instance.PlaySound(false);
        }
    }

    /// <summary>
    /// A state of 0 is refused and put back to 1, so the toggle cannot deselect; state 1 selects
    /// the shown vehicle.
    /// </summary>
    void OnSelectedToggleButtonClick(IUIObject uiObject)
    {
        if (m_selectedToggleButton.StateNum == 0)
        {
            m_selectedToggleButton.SetValueChangedDelegate(null);
            Singleton<CEClickSoundManager>.Instance.PlaySound(false);
            m_selectedToggleButton.SetToggleState(1);
            m_selectedToggleButton.SetValueChangedDelegate(OnSelectedToggleButtonClick);
        }
        else
        {
            Singleton<CEClickSoundManager>.Instance.PlaySound(true);
            CEOptionsManager.SetSelectedVehicle(m_currentItemIdx);
        }
    }

    public void OnBackClick(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);
        Singleton<CEMenuManager>.Instance.DisplayPanel(CEMenuManager.Panels.LEVEL_SELECTION);
    }

    /// <summary>
    /// In both modes the price must be strictly below the player's money, so a 500 price with 500
    /// money is refused.
    /// </summary>
    private void OnBuyButtonClick(IUIObject uiObject)
    {
        float playerMoney = CEGameManager.GetMoney();
        if (m_isDisplayingVehicles)
        {
            CEGameManager.BuyableVehicle vehicle = Singleton<CEGameManager>.Instance.GetBuyableVehicle(m_currentItemIdx);
            if (vehicle.moneyToBuy < playerMoney)
            {
                bool mustBuyVehiclesInOrder = Singleton<CEGameManager>.Instance.m_mustBuyVehiclesInOrder;
                // Without the order rule, any affordable vehicle can be bought; with it, the
                // previous vehicle must be owned, and vehicle 0 is checked against itself.
                if (!mustBuyVehiclesInOrder || (mustBuyVehiclesInOrder && CEOptionsManager.IsVehicleAvailable(Mathf.Max(0, m_currentItemIdx - 1))))
                {
                    Singleton<CESoundManager>.Instance.PlaySound(m_buySoundIdx);
                    // Owning, selecting and paying happen together, and then the arrows, the panel
                    // and the menu texts are refreshed to show the new state.
                    CEOptionsManager.SetCarAvailable(m_currentItemIdx);
                    CEOptionsManager.SetSelectedVehicle(m_currentItemIdx);
                    CEGameManager.AddMoney(-vehicle.moneyToBuy);
                    CheckNavigationButtonState();
                    RefreshPanel();
                    Singleton<CEMenuManager>.Instance.RefreshMoneyText();
                    Singleton<CEMenuManager>.Instance.RefreshTurboText();
                    Singleton<Analytics>.Instance.SendEvent("Purchase", "car", this.m_currentVehiclePreview.ToString(), CEGameManager.GetLastUnlockedLevel());
                }
            }
            else
            {
                Singleton<CEClickSoundManager>.Instance.PlaySound(false);
            }
        }
        else
        {
            CEGameManager.PurchasableItemInfo itemInfo = Singleton<CEGameManager>.Instance.m_itemsInfo[m_objectId];
            float price = 0f;
            if (!CEGameManager.IsInGamePlusMode())
            {
                price = Singleton<CEGameManager>.Instance.GetLevelInfo(CEGameManager.GetLastUnlockedLevel()).itemsPrices[m_objectId];
            }
            else
            {
                price = Singleton<CEGameManager>.Instance.GetLevelInfoPlus(CEGameManager.GetLastUnlockedLevel()).itemsPrices[m_objectId];
            }
            int itemCnt = CEGameManager.GetItemCnt(m_objectId);

            // An item needs enough money and a count below its maximum; each purchase adds one.
            if (price < playerMoney && itemCnt < itemInfo.maxItems)
            {
                Singleton<CESoundManager>.Instance.PlaySound(m_buySoundIdx);
                CEGameManager.SetItemCnt(m_objectId, itemCnt + 1);
                CEGameManager.AddMoney(-price);
                CheckNavigationButtonState();
                RefreshPanel();
                Singleton<CEMenuManager>.Instance.RefreshMoneyText();
                Singleton<CEMenuManager>.Instance.RefreshTurboText();
                Singleton<Analytics>.Instance.SendEvent("Purchase", "turbo", string.Empty, CEGameManager.GetLastUnlockedLevel());
            }
            else
            {
                Singleton<CEClickSoundManager>.Instance.PlaySound(false);
            }
        }
    }

    private void HideAllItemButtons()
    {
        for (int i = 0; i < m_itemsButton.Length; ++i )
        {
            m_itemsButton[i].Hide(true);
        }
    }


    /// <summary>
    /// Asks CEAdsManager for a rewarded video with OnVideoAdCompleted as the callback and logs the
    /// request.
    /// </summary>
    public void OnWatchAdsClick(IUIObject uiObject)
    {
        Singleton<CEClickSoundManager>.Instance.PlaySound(true);


        Singleton<CEAdsManager>.Instance.DisplayRewardedVideoAd(OnVideoAdCompleted);
        Singleton<Analytics>.Instance.SendEvent("Rewarded Ad", "turbo", string.Empty, CEGameManager.GetLastUnlockedLevel());
    }

    /// <summary>
    /// A successful ad fills the current item, m_objectId, up to its maximum count; the result is
    /// logged either way.
    /// </summary>
    private void OnVideoAdCompleted(bool success)
    {
        if (success)
        {
            CEGameManager.PurchasableItemInfo itemInfo = Singleton<CEGameManager>.Instance.m_itemsInfo[m_objectId];
            CEGameManager.SetItemCnt(m_objectId, itemInfo.maxItems);
            Singleton<CEMenuManager>.Instance.RefreshTurboText();
            RefreshPanel();
        }

        Singleton<Analytics>.Instance.SendEvent("Rewarded Ad completed", "turbo", "success : " + success.ToString(), CEGameManager.GetLastUnlockedLevel());
    }
}
