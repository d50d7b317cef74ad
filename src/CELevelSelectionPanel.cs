/*
 * Builds a paged grid of level tiles once, then fills it with a page's levels each time the
 * level-selection screen is shown or the page changes. CreateButtons instantiates the tile prefab
 * in rows under this object; RefreshButtons feeds each tile the normal and game-plus results for
 * the level it shows on the current page. m_currentPage is the shared state: OnDisplay starts it
 * at the page holding the last unlocked level, the previous and next handlers step it, and each
 * change reloads the page background, the navigation button states and the tiles in that order.
 * Garage and back buttons hand off to CEMenuManager.
 */
using UnityEngine;

public class CELevelSelectionPanel : Singleton<CELevelSelectionPanel> 
{
    /// <summary>
    /// Layout values in the local space of the panel; the grid is centred on x = 0 with its first
    /// row at firstRowHeight and each later row heightBetweenRows lower. m_buttonSizePct is passed
    /// to each tile, which applies it on its first refresh only.
    /// </summary>
    [System.Serializable]
    public class LevelButtonsSettings
    {
        public int numberPerRow = 5;
        public float heightBetweenRows = 3.0f;
        public float buttonsGridWidth = 20.0f;
        public float firstRowHeight = 7.0f;
        public float zOffset = -0.1f;
        public AlignType alignLastLevels = AlignType.CENTER;
        public float m_buttonSizePct = 1.0f;
        /// <summary>
        /// Tiles per page; a negative value means one tile per level (CreateButtons then sets it to
        /// the level count, so all levels are on page 0). RefreshButtons and the page arithmetic
        /// divide by this value.
        /// </summary>
        public int m_displayedButtonsCnt = 20;
    }

    [SerializeField] private UIButton                   m_backButton;
    [SerializeField] private UIButton                   m_garageButton;
    [SerializeField] private UIStateToggleBtn           m_previousButton;
    [SerializeField] private UIStateToggleBtn           m_nextButton;
    [SerializeField] private GameObject                 m_levelButton;
    [SerializeField] private LevelButtonsSettings       m_levelButtonsSettings;
    [SerializeField] private UIButton                   m_worldBackgroundButton;
    [SerializeField] string[]                           m_worldBackgroundsMaterialNames;
    /// <summary>
    /// Cache of loaded background materials, one slot per name in m_worldBackgroundsMaterialNames,
    /// indexed by page.
    /// </summary>
    Material[]                                          m_worldMaterials;

    private bool m_areButtonsCreated = false;
    private CELevelButton[] m_levelButtons;
    /// <summary>
    /// Zero-based page index; page p shows levels p × m_displayedButtonsCnt + 1 onward.
    /// </summary>
    private int m_currentPage = 0;

    /// <summary>
    /// Sizes the material cache to the name list and builds the tile grid once.
    /// </summary>
    public override void InitializeComponent()
    {
        m_backButton.AddValueChangedDelegate(OnBackButtonClick);
        m_worldMaterials = new Material[m_worldBackgroundsMaterialNames.Length];
        CreateButtons();
    }

    void OnDestroy()
    {
        m_backButton = null;
        m_levelButton = null;
        m_levelButtonsSettings = null;
        if(m_levelButtons != null)
        {
            System.Array.Clear(m_levelButtons, 0, m_levelButtons.Length);
        }
        m_garageButton = null;
        m_previousButton = null;
        m_nextButton = null;
        m_worldBackgroundsMaterialNames = null;
        m_worldBackgroundButton = null;
        if(m_worldMaterials != null)
        {
            System.Array.Clear(m_worldMaterials,0,m_worldMaterials.Length);
            m_worldMaterials = null;
        }
    }

    /// <summary>
    /// Runs at most once. If CEGameManager.Instance is null it returns before building anything and
    /// m_areButtonsCreated stays false.
    /// </summary>
    private void CreateButtons()
    {
        if (m_areButtonsCreated)
        {
            return;
        }

        CEGameManager gameManager = CEGameManager.Instance;

        if (gameManager == null)
        {
            return;
        }

        Transform parentTransform = base.transform;

        // The tile count equals the number of tiles per page, not the number of levels, unless the
        // setting is negative.
        int levelsNumber = m_levelButtonsSettings.m_displayedButtonsCnt;

        if(levelsNumber < 0)
        {
            levelsNumber = gameManager.GetLevelsNumber();
            m_levelButtonsSettings.m_displayedButtonsCnt = levelsNumber;
        }

        m_levelButtons = new CELevelButton[levelsNumber];

        // Columns are spread evenly over buttonsGridWidth: width 20 with 5 per row puts them 5
        // apart.
        float spaceBetweenButtons = m_levelButtonsSettings.buttonsGridWidth / (m_levelButtonsSettings.numberPerRow - 1);


        int lastRowLevelsNumber = m_levelButtonsSettings.numberPerRow;

        float alignOffset = 0.0f;

        for (int levelID = 0; levelID < levelsNumber; levelID++)
        {
            // At the start of each row it counts that row's tiles. Only the last row can hold
            // fewer than numberPerRow, and only that row gets an alignOffset, counted in column
            // spacings.
            if (levelID % m_levelButtonsSettings.numberPerRow == 0)
            {
                lastRowLevelsNumber = Mathf.Min(levelsNumber - levelID, m_levelButtonsSettings.numberPerRow);

                if (lastRowLevelsNumber < m_levelButtonsSettings.numberPerRow)
                {
                    switch (m_levelButtonsSettings.alignLastLevels)
                    {
                        case AlignType.CENTER:
                            // Example: 12 tiles at 5 per row leave 2 on the last row; centring
                            // gives an offset of (5 − 2) × 0.5 = 1.5 columns, so with width 20
                            // they sit at x = −2.5 and 2.5.
                            alignOffset = (m_levelButtonsSettings.numberPerRow - lastRowLevelsNumber) * 0.5f;
                            break;

                        case AlignType.LEFT:
                            alignOffset = 0.0f;
                            break;

                        case AlignType.RIGHT:
                            alignOffset = m_levelButtonsSettings.numberPerRow - lastRowLevelsNumber;
                            break;
                    }
                }
            }

            GameObject newButton = Instantiate(m_levelButton);


            Transform newButtonTransform = newButton.transform;

            newButtonTransform.parent = parentTransform;
            // x = −width/2 + (column + alignOffset) × spacing and y = firstRowHeight − row ×
            // heightBetweenRows. With the defaults, tile 7 is column 2, row 1: x = −10 + 2 × 5 =
            // 0, y = 7 − 3 = 4.
            newButtonTransform.localPosition = new Vector3(-m_levelButtonsSettings.buttonsGridWidth * 0.5f + ((levelID % m_levelButtonsSettings.numberPerRow) + alignOffset) * spaceBetweenButtons,
                                                           m_levelButtonsSettings.firstRowHeight - (levelID / m_levelButtonsSettings.numberPerRow) * m_levelButtonsSettings.heightBetweenRows,
                                                           m_levelButtonsSettings.zOffset);

            m_levelButtons[levelID] = newButton.GetComponent<CELevelButton>();
        }

        m_areButtonsCreated = true;
    }

    /// <summary>
    /// Tile i on page p shows 1-based level i + 1 + p × m_displayedButtonsCnt; with 20 per page,
    /// tile 0 on page 1 shows level 21.
    /// </summary>
    private void RefreshButtons()
    {
        for (int i = 0; i < m_levelButtons.Length; i++)
        {
            m_levelButtons[i].InitLevelButton(CEGameManager.GetTrackResults((i + 1) + m_currentPage * m_levelButtonsSettings.m_displayedButtonsCnt), CEGameManager.GetTrackResultsPlus((i + 1) + m_currentPage * m_levelButtonsSettings.m_displayedButtonsCnt), m_levelButtonsSettings.m_buttonSizePct);
        }
    }

    /// <summary>
    /// Entry point when the menu shows this panel. It rebinds the garage button, picks the start
    /// page, then updates the background, the arrows and the tiles, in that order.
    /// </summary>
    public void OnDisplay()
    {
        m_garageButton.SetValueChangedDelegate(OnGarageClick);

        if(!CEGameManager.IsInGamePlusMode())
        {
            // The start page holds the last unlocked level, capped at the last level. Example: 45
            // levels, last unlocked 23, 20 per page: min(44, 22) / 20 = 1.
            m_currentPage = Mathf.Min(CEGameManager.Instance.GetLevelsNumber() - 1, CEGameManager.GetLastUnlockedLevel() - 1) / m_levelButtonsSettings.m_displayedButtonsCnt;
        }
        else
        {
            m_currentPage = Mathf.Min(CEGameManager.Instance.GetLevelsNumber() - 1, CEGameManager.GetLastUnlockedLevelPlus() - 1) / m_levelButtonsSettings.m_displayedButtonsCnt;
        }

        LoadCurrentWorldPreview();
        CheckNavigationButtonState();
        RefreshButtons();
    }

    /// <summary>
    /// Handlers are detached while the toggle states are set and reattached after, so no
    /// value-changed notification from these calls re-enters the click handlers. State 1 marks the
    /// end stops.
    /// </summary>
    private void CheckNavigationButtonState()
    {
        m_previousButton.SetValueChangedDelegate(null);
        m_nextButton.SetValueChangedDelegate(null);


        if (m_currentPage == 0)
        {
            m_previousButton.SetToggleState(1);
        }
        else
        {
            m_previousButton.SetToggleState(0);
        }


        // The last page index is (levels − 1) / per page with integer division; 45 levels at 20
        // per page give page 2.
        if (m_currentPage == (CEGameManager.Instance.GetLevelsNumber() - 1) / m_levelButtonsSettings.m_displayedButtonsCnt)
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

    public void OnBackButtonClick(IUIObject uiObject)
    {
        CEClickSoundManager.Instance.PlaySound(true);
        CEMenuManager.Instance.DisplayPanel(CEMenuManager.Panels.HOME);
    }

    /// <summary>
    /// A StateNum of 0 at callback time gives the negative sound and sets the button back to state
    /// 1 with the handler detached; any other state moves one page back, clamped at 0, and
    /// refreshes the background, the arrows and the tiles.
    /// </summary>
    private void OnPreviousButtonClick(IUIObject uiObject)
    {
        if (m_previousButton.StateNum == 0)
        {
            m_previousButton.SetValueChangedDelegate(null);

            CEClickSoundManager.Instance.PlaySound(false);

            m_previousButton.SetToggleState(1);

            m_previousButton.SetValueChangedDelegate(OnPreviousButtonClick);
        }
        else
        {
            CEClickSoundManager.Instance.PlaySound(true);

            m_currentPage = Mathf.Max(m_currentPage - 1, 0);
            LoadCurrentWorldPreview();

            CheckNavigationButtonState();
            RefreshButtons();
        }
    }

    /// <summary>
    /// Mirrors OnPreviousButtonClick, stepping forward and clamping at the last page index.
    /// </summary>
    private void OnNextButtonClick(IUIObject uiObject)
    {
        if (m_nextButton.StateNum == 0)
        {
            m_nextButton.SetValueChangedDelegate(null);

            CEClickSoundManager.Instance.PlaySound(false);

            m_nextButton.SetToggleState(1);

            m_nextButton.SetValueChangedDelegate(OnNextButtonClick);
        }
        else
        {
            CEClickSoundManager.Instance.PlaySound(true);

            m_currentPage = Mathf.Min(m_currentPage + 1, (CEGameManager.Instance.GetLevelsNumber() - 1) / m_levelButtonsSettings.m_displayedButtonsCnt);
            LoadCurrentWorldPreview();
            CheckNavigationButtonState();
            RefreshButtons();
        }
    }

    private void OnGarageClick(IUIObject uiObject)
    {
        CEClickSoundManager.Instance.PlaySound(true);
        CEMenuManager.Instance.DisplayPanel(CEMenuManager.Panels.GARAGE);
    }

    private void LoadCurrentWorldPreview()
    {
        if (m_worldBackgroundButton != null)
        {
            // Materials load lazily and are cached per page. A page with no name entry keeps the
            // background shown before.
            if (m_currentPage < m_worldBackgroundsMaterialNames.Length && m_worldMaterials[m_currentPage] == null)
            {
                m_worldMaterials[m_currentPage] = Resources.Load<Material>(m_worldBackgroundsMaterialNames[m_currentPage]);
            }

            if (m_currentPage < m_worldMaterials.Length)
            {
                m_worldBackgroundButton.GetComponent<Renderer>().sharedMaterial = m_worldMaterials[m_currentPage];
            }
        }
    }
}
