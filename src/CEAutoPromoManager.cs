using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Shows one promo, picked at random, on a button. Promos come from an XML file, either downloaded
/// at most once a day and cached in PlayerPrefs, or loaded from Resources. The first click on each
/// game grants money.
/// </summary>
public class CEAutoPromoManager : Singleton<CEAutoPromoManager>
{
	public struct PromoInfo
	{
		public int		gameId;
		public Vector2	imageSize;
		public string	pictureName;
		public string	marketLink;
		public int		money;
		public Texture2D texture;
		public string 	gameName;
	}
	
	public enum AndroidMarket
	{
		GOOGLE,
		AMAZON,
		SAMSUNG
	}

	/// <summary>
	/// Delay before a failed XML or image download is retried: 2 * 60 = 120 seconds.
	/// </summary>
	public const float	C_RETRY_DOWNLOAD_DELAY = 2 * 60f;

	/// <summary>
	/// Market for the android version.
	/// </summary>
	public const AndroidMarket C_MARKET_USED = AndroidMarket.GOOGLE;

	public const string C_AUTOPROMO_URL = "http://promo.example/autopromo/";

	/// <summary>
	/// Relative path (inside the persistentDataPath) where the autopomo images will be stored
	/// </summary>
	public const string C_IMAGES_DIRECTORY = "/Promo/";

	/// <summary>
	/// In Resources mode, everything after the first '.' is dropped, so this name loads the asset
	/// "AlvinoPromo-1".
	/// </summary>
	public const string C_XML_NAME = "AlvinoPromo-1.xml";

	/// <summary>
	/// True if the promotions are downloaded from the server, false if they are loaded from the resources.
	/// </summary>
	[SerializeField] bool m_loadFromInternet;

	/// <summary>
	/// Resources path where the autopromo xml and images reside.
	/// </summary>
	[SerializeField] string m_texturesPath;

	#region Private members
	/// <summary>
	/// True if the xml is being downloaded from the serverer. False otherwise.
	/// </summary>
	private	bool				m_isTryingToDownloadXml = false;

	/// <summary>
	/// Collection of promotions to display in the game.
	/// </summary>
	private PromoInfo[]			m_promoInfos;

	/// <summary>
	/// True if the image is being downloaded from the server. False otherwise.
	/// </summary>
	private bool				m_isDownloadingImage = false;

	/// <summary>
	/// True if last download was successful, false otherwise.
	/// </summary>
	private bool				m_lastImageDownloadedSuccessfully;

	/// <summary>
	/// Button to display the autopromo.
	/// </summary>
	[SerializeField] UIButton m_autopromoButton;
	[SerializeField] UIButton m_moneyIcon;

	/// <summary>
	/// Index of the promo currently displayed.
	/// </summary>
	private int					m_selectedAutopromo;
	#endregion

	public bool m_displayOnlyAutopromo = true;
	
	public override void InitializeComponent()
	{
		if (m_loadFromInternet)
		{
			if (GetLastXmlDownloadDate() != DateTime.Today.ToString())
			{
				// Try to download the XML only if we didn't
				// tried in the same day.
				StartCoroutine(TryDownloadXml());
			}
			else 
			{
				// Otherwise we use the last downloaded XML.
				StartCoroutine(ParseXml(GetLastDownloadedXml()));
			}
			
			StartCoroutine(UpdateRoutine());
		}
		else
		{
			// If Autopromo wasn't showed last time 
			// we load the xml to show it now
			if(!WasAutoPromoShowedLastTime() || m_displayOnlyAutopromo)
			{
				StartCoroutine(ParseXml(Resources.Load<TextAsset>(m_texturesPath + C_XML_NAME.Split(new char[] { '.' })[0]).text));
				SetWasAutoPromoShowed(true);
			}
			else
			{
				SetWasAutoPromoShowed(false);
			}
		}
	}

	void OnDestroy()
	{
		m_promoInfos = null;
		m_autopromoButton = null;
		m_moneyIcon = null;
		StopAllCoroutines();
	}

	IEnumerator UpdateRoutine()
	{
		while(true)
		{
			// Checks every 600 seconds (10 minutes) whether the day has changed, so a session that
			// runs past midnight fetches the new XML.
			yield return new WaitForSeconds(60 * 10);
			if (GetLastXmlDownloadDate() != DateTime.Today.ToString())
			{
				// Try to download the XML only if we didn't
				// tried in the same day.
				StartCoroutine(TryDownloadXml());
			}
		}
	}
	
	public void DisplayAutopromo()
	{
		if (m_promoInfos == null)
			return;
		
		// Generate a random value 
		// (get each game with the same probability)
		m_selectedAutopromo = UnityEngine.Random.Range(0, m_promoInfos.Length);
		
		// Clamp the selected promo maybe no needed ..
		m_selectedAutopromo = Mathf.Min(m_selectedAutopromo, m_promoInfos.Length - 1);
		
		// Load and set the texture in the autopromo buttons.
		CreateTexture(m_selectedAutopromo);
		
		// The texture is null when the image file is missing or unreadable; the button is then
		// left as it was.
		if (m_promoInfos[m_selectedAutopromo].texture != null)
		{
			m_autopromoButton.Hide(false);
			m_autopromoButton.SetUVs(new Rect(0, 0, 1, 1));
			m_autopromoButton.SetTexture(m_promoInfos[m_selectedAutopromo].texture);
			m_autopromoButton.Hide(false);

			if (WasGameInstalled(m_promoInfos[m_selectedAutopromo].gameId))
			{
				m_moneyIcon.Hide(true);
			}
			else
			{
				// The label must contain a '$' placeholder. The replacement rewrites the label's
				// own text.
				m_moneyIcon.Text = m_moneyIcon.Text.Replace("$", m_promoInfos[m_selectedAutopromo].money.ToString());
				m_moneyIcon.Hide(false);
			}

			m_autopromoButton.SetValueChangedDelegate(OnAutoPromoClick);
		}
	}
			
	
	IEnumerator TryDownloadXml()
	{
		// Set before the request, so a pending RetryDownloadXml sees it and does not start a
		// second download.
		m_isTryingToDownloadXml = true;
		
		WWW xmlFromWeb = new WWW(C_AUTOPROMO_URL + C_XML_NAME);
		yield return xmlFromWeb;
		
		if (xmlFromWeb.error != null)
		{
			// Cleared before scheduling the retry, or the retry would give up.
			m_isTryingToDownloadXml = false;
			StartCoroutine(RetryDownloadXml());
			yield break;
		}
		
		m_isTryingToDownloadXml = false;

		// If no error, save the last downloaded xml and
		// store it in the game preferences.
		SetLastDownloadedXml(xmlFromWeb.text);
		// The date is stored only after a successful download, so a failed day keeps retrying.
		SetLastXmlDownloadedDate(DateTime.Today.ToString());

		// And continue with the xml parsing.
		StartCoroutine(ParseXml(xmlFromWeb.text));
	}
	
	IEnumerator RetryDownloadXml()
	{
		yield return new WaitForSeconds(C_RETRY_DOWNLOAD_DELAY);
		
		if (m_isTryingToDownloadXml)
			yield break;
		
		// Else try to download (again) the xml.
		StartCoroutine(TryDownloadXml());
	}
		
	IEnumerator ParseXml(string xml)
	{
		// Parse the xml doing display custom promo 
		XmlDocument xmlDoc = new XmlDocument();
		// LoadXml throws on empty or malformed text, such as an empty cache. That ends the
		// coroutine and keeps the previous promos.
		xmlDoc.LoadXml(xml);
		List<PromoInfo> promoInfos = new List<PromoInfo>();
		int gameIdx = 0;
		
		// Gets all the Source nodes
		// (nodes of the Source)
		XmlNodeList sourceList = xmlDoc.GetElementsByTagName("Source");
		
		// For each "Source" we parse 
		// the attributes
		foreach (XmlNode source in sourceList)
		{
			// Attributes are read by position, so their order in the XML must not change. The
			// parent node holds the game id at index 0 and the game name at index 1.
			XmlAttributeCollection attributes = source.Attributes;
			
			// Store all the Games in the array.
			// OS;MARKET;PICTURENAME;X;Y;LINK;MONEY			
			string os = attributes[0].Value;
			
			// Skip it if it is from another device type
			if (os != "Android")
				continue;
			
			int marketIdx = -1;
			// MARKET is the numeric AndroidMarket value: GOOGLE=0, AMAZON=1, SAMSUNG=2. A
			// non-numeric value only skips this source.
			if (!int.TryParse(attributes[1].Value, out marketIdx))
				continue;			

			if (marketIdx != (int)C_MARKET_USED)
				continue;
			
			// For Each promo, we save: 
			// 	1. It picture name 
			//	2. It display size 
			// 	3. The link to the market/appstore
			//  4. The money to gain for play the game.
			PromoInfo pInfo = new PromoInfo();
			pInfo.pictureName = attributes[2].Value;
			// int.Parse throws on a bad size or money value. That aborts the whole parse, not just
			// this source.
			pInfo.imageSize = new Vector2(int.Parse(attributes[3].Value), int.Parse(attributes[4].Value));
			pInfo.marketLink = attributes[5].Value;
			pInfo.money = int.Parse(attributes[6].Value);
			pInfo.gameId = int.Parse(source.ParentNode.Attributes[0].Value);
			pInfo.gameName = source.ParentNode.Attributes[1].Value;
			
			// If the xml is from the internet, then we look if the
			// images in the package (source) (generated by the tools)
			// match with the local ones, and download or just adding
			// to the list of promo (the proper texture will be lazy-loaded when
			// the texture is about to be set (this saves memory).
			if (m_loadFromInternet)
			{
				if (!IsImageAlreadyStored(pInfo.pictureName))
				{
					// Download the image received from the server.
					StartCoroutine(TryDownloadImage(pInfo.pictureName));

					// Images are downloaded one at a time. The shared flags allow only one
					// download in flight.
					while (m_isDownloadingImage)
						yield return null;

					// A promo whose image failed is left out. RetryDownloadImage parses again
					// later and fetches only the images that are still missing.
					if (m_lastImageDownloadedSuccessfully)
					{
						// Just add the game, the texture will be lazy loaded.
						promoInfos.Add(pInfo);
					}

					gameIdx++;
				}
				else
				{					
					// Just add the game, the texture will be lazy loaded.
					promoInfos.Add(pInfo);
					gameIdx++;
				}
			}
			else
			{
				// Just add the game, the texture will be lazy loaded.
				promoInfos.Add(pInfo);
				gameIdx++;
			}
		}
		

		// An empty result keeps the previous promos instead of clearing them.
		if (promoInfos.Count != 0)
		{
			m_promoInfos = promoInfos.ToArray();
		}

		// Shows the promo automatically only in the menu scene, and only while the button is still
		// hidden.
		if (m_autopromoButton != null && Application.loadedLevel == (int)CESceneManager.ScenesIdx.MENU && m_autopromoButton.IsHidden())
		{
			DisplayAutopromo();
		}
	}

	/// <summary>
	/// Retrys the download image if an error was 
	/// produced when trying to download the image.
	/// </summary>
	/// <returns>The download image.</returns>
	IEnumerator RetryDownloadImage()
	{
		yield return new WaitForSeconds(C_RETRY_DOWNLOAD_DELAY);
		
		// Gives up if a download is already running, since that one will finish the parse.
		if (m_isTryingToDownloadXml || m_isDownloadingImage)
			yield break;
		
		if (GetLastXmlDownloadDate() != DateTime.Today.ToString())
		{
			StartCoroutine(TryDownloadXml());
		}
		else
		{
			StartCoroutine(ParseXml(GetLastDownloadedXml()));
		}
	}

	/// <summary>
	/// Determines if the image exist in the file system. 
	/// </summary>
	/// <returns><c>true</c> if the image with the specified imageName is already stored; otherwise, <c>false</c>.</returns>
	/// <param name="imageName">Image name.</param>
	bool IsImageAlreadyStored(string imageName)
	{
		string imagePath = GetImagePath(imageName);
		return imagePath != null && File.Exists(imagePath);
	}

	/// <summary>
	/// Gets the full path of the image inside the autopromo directory,
	/// or null if the name does not resolve to a file inside it.
	/// </summary>
	private static string GetImagePath(string imageName)
	{
		try
		{
			// Resolves the directory and ends it with exactly one separator, so the prefix check
			// below matches only entries inside it.
			string directory = Path.GetFullPath(Application.persistentDataPath + C_IMAGES_DIRECTORY)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string imagePath = Path.GetFullPath(directory + imageName);
			// With directory "/d/Promo/", "a.png" gives "/d/Promo/a.png" and is accepted.
			// "../a.png" resolves to "/d/a.png" and is rejected, as is an empty name that resolves
			// to the directory itself.
			if (imagePath.Length <= directory.Length || !imagePath.StartsWith(directory, StringComparison.Ordinal))
				return null;
			return imagePath;
		}
		catch
		{
			return null;
		}
	}
	
	/// <summary>
	/// Tries to download the image with name 'imageName'. 
	/// The image is got from the autopromo url followed by 'imageName'.
	/// </summary>
	/// <returns>The download image.</returns>
	/// <param name="imageName">Image name.</param>
	IEnumerator TryDownloadImage(string imageName)
	{
		// Download the image
		m_isDownloadingImage = true;
		string imagePath = GetImagePath(imageName);
		// A rejected name counts as a failed download but schedules no retry.
		if (imagePath == null)
		{
			m_isDownloadingImage = false;
			m_lastImageDownloadedSuccessfully = false;
			yield break;
		}
		WWW imageFromWeb = new WWW(C_AUTOPROMO_URL + imageName);
		yield return imageFromWeb;
		
		if (imageFromWeb.error != null)
		{
			// Both flags are reset before returning, so ParseXml stops waiting and sees the
			// failure.
			m_isDownloadingImage = false;
			m_lastImageDownloadedSuccessfully = false;
			StartCoroutine(RetryDownloadImage());
			yield break;
		}
		
		// Save the image to disk.
		var imageData = imageFromWeb.bytes;
		string autopromoDirectory = Application.persistentDataPath + C_IMAGES_DIRECTORY;
		if (!Directory.Exists(autopromoDirectory))
			Directory.CreateDirectory(autopromoDirectory);
		bool saved = false;
		try
		{
			using (FileStream imageFile = File.Create(imagePath))
			{
				imageFile.Write(imageData, 0, imageData.Length);
				imageFile.Close();
				saved = true;
			}
		}
		catch
		{
			// A partly written file would pass for a stored image.
			if (File.Exists(imagePath))
				File.Delete(imagePath);
		}
		
		m_isDownloadingImage = false;
		// Both flags change in the same frame, so ParseXml reads a result that matches this
		// download.
		m_lastImageDownloadedSuccessfully = saved;
	}
	
	private Texture2D CreateTexture(int promoIdx)
	{
		if (m_loadFromInternet)
		{
			if (m_promoInfos[promoIdx].texture != null)
				return m_promoInfos[promoIdx].texture;
			// The size from the XML only sizes the read buffer. LoadImage resizes the texture to
			// the decoded image.
			Texture2D autoPromoTexture = new Texture2D((int)m_promoInfos[promoIdx].imageSize.x, (int)m_promoInfos[promoIdx].imageSize.y, TextureFormat.RGB24, false);
			// The encoded file is read up to width * height * 4 bytes; for example, 256x128 gives
			// 131072.
			byte[] imageData = new byte[autoPromoTexture.width * autoPromoTexture.height * 4];
			bool loadedSuccessfully = false;
			try
			{
				var path = GetImagePath(m_promoInfos[promoIdx].pictureName);
				// A null path from GetImagePath throws here and is caught and logged like any read
				// error.
				using (FileStream imageFile = File.OpenRead(path))
				{
					imageFile.Read(imageData, 0, autoPromoTexture.width*autoPromoTexture.height*4);
					imageFile.Close();
					loadedSuccessfully = true;
				}
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
			
			if (loadedSuccessfully)
			{
				autoPromoTexture.LoadImage(imageData);
			
				// Store the texture to avoid new creation each time.
				m_promoInfos[promoIdx].texture = autoPromoTexture;
				
				return autoPromoTexture;
			}
			
			// Frees the unused texture so a failed load does not leak GPU memory.
			Destroy(autoPromoTexture);
			return null;
		}		
		else
		{
			m_promoInfos[promoIdx].texture =  Resources.Load<Texture2D>(m_texturesPath + m_promoInfos[m_selectedAutopromo].pictureName.Split(new char[] { '.' })[0]);
			return m_promoInfos[promoIdx].texture;
		}
	}
	
	/// <summary>
	/// Raises the auto promo click event.
	/// </summary>
	/// <param name="uiObject">Clicked UI object.</param>
	private void OnAutoPromoClick(IUIObject uiObject)
	{
		// Go to the market or app store
		Application.OpenURL(m_promoInfos[m_selectedAutopromo].marketLink);

		// The game is marked installed before the delayed reward, so clicks within the 3 seconds
		// do not pay twice.
		if (!WasGameInstalled(m_promoInfos[m_selectedAutopromo].gameId))
		{
			// Send analytics and give the gold/real money for playing the game
			Singleton<Analytics>.Instance.SendEvent("autopromo", "clickMoney", m_promoInfos[m_selectedAutopromo].gameName, int.MinValue);

			SetGameInstalled(m_promoInfos[m_selectedAutopromo].gameId);
			m_moneyIcon.Hide(true);
			StartCoroutine(AddMoneyDelayed(m_promoInfos[m_selectedAutopromo].money));

		}
		else
		{
			Singleton<Analytics>.Instance.SendEvent("autopromo", "clickFree", m_promoInfos[m_selectedAutopromo].gameName, int.MinValue);
		}
	}

	IEnumerator AddMoneyDelayed(int moneyToAdd)
	{
		yield return new WaitForSeconds(3);

		CEGameManager.AddMoney(moneyToAdd);

		// Update gold (gold)
		Singleton<CEMenuManager>.Instance.RefreshMoneyText();
	}
		
	public static void SetLastXmlDownloadedDate(string date)
	{
		PlayerPrefs.SetString("autopromo date", date);
		PlayerPrefs.Save();
	}
	
	public static string GetLastXmlDownloadDate()
	{
		return PlayerPrefs.GetString("autopromo date", string.Empty);
	}
	
	public static void SetLastDownloadedXml(string xml)
	{
		PlayerPrefs.SetString("autopromo xml", xml);
		PlayerPrefs.Save();
	}
	
	public static string GetLastDownloadedXml()
	{
		return PlayerPrefs.GetString("autopromo xml", string.Empty);
	}
	
	/// <summary>
	/// Determines if game with id 'gameId' was already installed.
	/// </summary>
	/// <returns><c>true</c> if this instance game is installed the specified gameId; otherwise, <c>false</c>.</returns>
	/// <param name="gameId">Game id.</param>
	public static bool WasGameInstalled(int gameId)
	{
		// Key is "installed-<gameId>"; the value 1 means the reward was already given.
		return PlayerPrefs.GetInt("installed-" + gameId, 0) == 1;
	}
	
	/// <summary>
	/// Sets the game with id 'gameId' as installed.
	/// </summary>
	/// <param name="gameId">Game id.</param>
	public static void SetGameInstalled(int gameId)
	{
		PlayerPrefs.SetInt("installed-" + gameId, 1);
		PlayerPrefs.Save();
	}

	public static bool WasAutoPromoShowedLastTime()
	{
		return (PlayerPrefs.GetInt("autoPromoShowed", 0) == 1);
	}

	public static void SetWasAutoPromoShowed(bool isAutopromoShowed)
	{
		PlayerPrefs.SetInt("autoPromoShowed", isAutopromoShowed ? 1 : 0);
		PlayerPrefs.Save();
	}
}
