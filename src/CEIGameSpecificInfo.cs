/// <summary>
/// Abstract base whose subclasses handle race end, game end and cars loaded, sharing a result popup
/// reference and results info; OnDestroy drops the popup.
/// </summary>
public abstract class CEIGameSpecificInfo : Singleton<CEIGameSpecificInfo>
{
    protected CERaceResultPopup m_resultPanel;

    protected CETrackManager.ResultsInfo m_resultsInfo;


    public abstract void OnRaceEnd(CETrackManager.ResultsInfo resultsInfo, float delay = 0f);
    public abstract void OnGameEnd(float delay = 0f);

    public abstract void OnCarsLoaded();
    

    void OnDestroy()
    {
        m_resultPanel = null;
    }
}
