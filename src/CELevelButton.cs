/*
 * Drives one level tile in a level-selection grid from a level's result data and loads that
 * level's track when the tile is clicked while unlocked. InitLevelButton must run before the tile
 * can be clicked: it stores the result, sets the background, lock, completion and best-time
 * visuals, and only then attaches OnLevelClick. In game-plus mode the lock shown and the lock the
 * click obeys come from the game-plus result rather than the normal one. OnLevelClick reads the
 * level number, lock flag and stored result that the last InitLevelButton call left behind.
 */
using UnityEngine;

public class CELevelButton : FlashReadyMonoBehaviour
{
    [SerializeField] private UIStateToggleBtn m_background;
    [SerializeField] private UIButton m_lockedIcon;
    [SerializeField] private UIButton m_completedIcon;
    [SerializeField] private SpriteText m_levelNumberText;
    [SerializeField] private SpriteText m_bestTimeText;
    [SerializeField] private int m_levelNumber = -1;
    [SerializeField] private bool m_isLocked;
    [SerializeField] private UIStateToggleBtn[] m_completionLevels;
    [SerializeField] private UIStateToggleBtn m_gamePlusCompletion;
    /// <summary>
    /// Kept from the last InitLevelButton call so OnLevelClick can restore the background state
    /// that matches the level's normal completion.
    /// </summary>
    private CEGameManager.TrackResultInfo m_trackResult;
    /// <summary>
    /// True until the first InitLevelButton call ends; it limits size scaling to that first call.
    /// </summary>
    private bool m_firstInit = true;

    public override void InitializeComponent()
    {
    }

    void OnDestroy()
    {
        m_background = null;
        m_lockedIcon = null;
        m_levelNumberText = null;
        m_bestTimeText = null;
        m_completedIcon = null;
        System.Array.Clear(m_completionLevels, 0, m_completionLevels.Length);
        m_completionLevels = null;
        m_gamePlusCompletion = null;
    }

    /// <summary>
    /// Every branch below sets each indicator it touches to an explicit state, so one tile can be
    /// refreshed any number of times for different results. size scales the visuals, 1.0 meaning no
    /// change.
    /// </summary>
    public void InitLevelButton(CEGameManager.TrackResultInfo resultInfo, CEGameManager.TrackResultInfo gamePlusResultInfo, float size = 1.0f)
    {
        m_trackResult = resultInfo;

        // The click handler is detached while the states below are set and attached again at the
        // end, so no value-changed notification raised during this setup reaches OnLevelClick.
        m_background.SetValueChangedDelegate(null);

        m_levelNumber = resultInfo.levelID;
        m_isLocked = resultInfo.isLevelLocked;

        // Scaling multiplies the current sizes, so it runs once only; a size of 0.8 applied on a
        // second refresh would shrink the tile to 0.64.
        if (m_firstInit && size != 1.0f)
        {
            m_levelNumberText.SetCharacterSize(m_levelNumberText.characterSize * size);
            m_background.width *= size;
            m_background.height *= size;
            m_lockedIcon.width *= size;
            m_lockedIcon.height *= size;
        }

        m_levelNumberText.Text = m_levelNumber.ToString();

        if (!resultInfo.isLevelLocked)
        {
            m_levelNumberText.SetColor(Color.white);

            if(m_lockedIcon != null)
            {
                m_lockedIcon.Hide(true);
            }

            if(m_bestTimeText != null)
            {
                m_bestTimeText.Hide(false);
            }

            // Unlocked but not completed: background state 2, no completed icon and every
            // completion toggle cleared.
            if (!resultInfo.isLevelCompleted)
            {
                if (m_background != null)
                {
                    m_background.SetToggleState(2, true);
                }

                if (m_completedIcon != null)
                {
                    m_completedIcon.Hide(true);
                }

                if(m_completionLevels != null)
                {
                    for(int i=0; i<m_completionLevels.Length; i++)
                    {
                        if(m_completionLevels[i] != null)
                        {
                            m_completionLevels[i].SetToggleState(0);
                        }
                    }
                }

                if(m_gamePlusCompletion != null)
                {
                    m_gamePlusCompletion.SetToggleState(0);
                }
            }
            else
            {
                if (m_background != null)
                {
                    m_background.SetToggleState(1, true);
                }

                if (m_completedIcon != null)
                {
                    m_completedIcon.Hide(false);
                }

                // A levelCompletionEasy of -1 leaves the completion toggles as they were. The
                // tiers overlap, and the highest one that reaches an index wins: with hard 1,
                // medium 2 and easy 3, toggles 0, 1 and 2 take states 3, 2 and 1, and any further
                // toggle takes 0.
                if(resultInfo.levelCompletionEasy != -1 && m_completionLevels != null)
                {
                    for (int i = 0; i < m_completionLevels.Length; i++)
                    {
                        if (m_completionLevels[i] != null)
                        {
                            if (i < resultInfo.levelCompletionHard)
                            {
                                m_completionLevels[i].SetToggleState(3);
                            }
                            else if (i < resultInfo.levelCompletionMedium)
                            {
                                m_completionLevels[i].SetToggleState(2);
                            }
                            else if (i < resultInfo.levelCompletionEasy)
                            {
                                m_completionLevels[i].SetToggleState(1);
                            }
                            else
                            {
                                m_completionLevels[i].SetToggleState(0);
                            }
                        }
                    }
                }

                if (m_gamePlusCompletion != null) 
                {
                    // Mathf.Max maps a -1 easy completion in the game-plus result to state 0.
                    m_gamePlusCompletion.SetToggleState(Mathf.Max(gamePlusResultInfo.levelCompletionEasy, 0));
                }
            }
        }
        else
        {
            // Locked: grey number, background state 0, lock icon shown, best time hidden and all
            // completion toggles cleared.
            m_levelNumberText.SetColor(CEMenuManager.C_GREY);

            if (m_completedIcon != null)
            {
                m_completedIcon.Hide(true);
            }

            if (m_background != null)
            {
                m_background.SetToggleState(0, true);
            }

            if(m_lockedIcon != null)
            {
                m_lockedIcon.Hide(false);
            }

            if(m_completionLevels != null)
            {
                for (int i = 0; i < m_completionLevels.Length; i++)
                {
                    if (m_completionLevels[i] != null)
                    {
                        m_completionLevels[i].SetToggleState(0);
                    }
                }
            }

            if (m_gamePlusCompletion != null)
            {
                m_gamePlusCompletion.SetToggleState(0);
            }

            if(m_bestTimeText != null)
            {
                m_bestTimeText.Hide(true);
            }
        }

        if (m_bestTimeText != null)
        {
            // int.MaxValue marks a level with no recorded time, which shows as "-".
            if (resultInfo.bestTime != int.MaxValue)
            {
                m_bestTimeText.Text = CEVehicleUTils.SecondsToTime(resultInfo.bestTime);
            }
            else
            {
                m_bestTimeText.Text = "-";
            }
        }

        // In game-plus mode the lock icon and m_isLocked follow the game-plus result and override
        // what the normal result set above. A level unlocked normally but locked in game plus
        // shows the lock and cannot be launched.
        if (CEGameManager.IsInGamePlusMode())
        {
            if (gamePlusResultInfo.isLevelLocked)
            {
                if (m_lockedIcon != null)
                {
                    m_lockedIcon.Hide(false);
                    m_completedIcon.Hide(true);
                }
            }
            else
            {
                if (m_lockedIcon != null)
                {
                    m_lockedIcon.Hide(true);
                }
            }

            m_isLocked = gamePlusResultInfo.isLevelLocked;
        }

        m_background.SetValueChangedDelegate(OnLevelClick);

        m_firstInit = false;
    }

    /// <summary>
    /// Value-changed handler on the background. A locked tile is forced to background state 0 with
    /// the negative click sound. An unlocked tile is returned to state 1 or 2 by normal completion,
    /// then the track scene for m_levelNumber is loaded.
    /// </summary>
    private void OnLevelClick(IUIObject uiObject)
    {
        if (m_isLocked)
        {
            if (m_background != null)
            {
                m_background.SetState(0);
            }

            CEClickSoundManager.Instance.PlaySound(false);
        }
        else
        {
            if (m_background != null)
            {
                if (m_trackResult.isLevelCompleted)
                {
                    m_background.SetState(1);
                }
                else
                {
                    m_background.SetState(2);
                }
            }

            CEClickSoundManager.Instance.PlaySound(true);
            CESceneManager.Instance.LoadTrackScene(m_levelNumber);
        }
    }
}
