using UnityEngine;

/// <summary>
/// Root of a generated track prefab. The generator saves only the ordered names of the parts it
/// chose; LoadTrack rebuilds the track from them: the starting line at the track's origin, then
/// each part's entry (its root) on the previous part's exit, first part on the origin.
/// </summary>
public class TGTrackContainer : Singleton<TGTrackContainer>
{
	/// <summary>
	/// Name of the child that marks where a part ends and the next part begins.
	/// </summary>
	public const string C_EXIT_MARKER_NAME = "Exit";

	#region public members

	/// <summary>
	/// Prefab names under CEGameManager.m_pathToTrackPartsPrefab, in driving order.
	/// </summary>
	[SerializeField]
	private string[] m_partNames;

	/// <summary>
	/// Waypoints of the generated layout, registered by CETrackManager with the pathfinding manager.
	/// </summary>
	public CEIPathfindinMap m_pathfindingMap;

	/// <summary>
	/// The starting grid, which comes with the starting line; set by LoadTrack.
	/// </summary>
	[System.NonSerialized]
	public CEStartingPositionsContainer m_startingPositions;

	#endregion

	public override void InitializeComponent()
	{
	}

	void OnDestroy()
	{
		m_partNames = null;
		m_pathfindingMap = null;
		m_startingPositions = null;
	}

	#region public methods

	/// <summary>
	/// A part that the scene's rules refuse after the previous one is left out and logged. The
	/// collectibles manager, when there is one, then places the track's collectibles, and the mesh
	/// merge manager, when there is one, merges the decorations' meshes.
	/// </summary>
	public void LoadTrack()
	{
		CEGameManager gameManager = Singleton<CEGameManager>.Instance;
		TGIRulesManager rulesManager = Singleton<TGIRulesManager>.Instance;
		Transform trackTransform = transform;

		m_startingPositions = AddPart(Resources.Load(gameManager.m_pathToTrackStartingLine) as GameObject, trackTransform).GetComponent<CEStartingPositionsContainer>();

		Transform exit = trackTransform;
		TGITrackNodePart lastPart = null;
		for (int i = 0; i < m_partNames.Length; i++)
		{
			GameObject partPrefab = Resources.Load(gameManager.m_pathToTrackPartsPrefab + "/" + m_partNames[i]) as GameObject;
			TGITrackNodePart nodePart = partPrefab.GetComponent<TGITrackNodePart>();
			if (!rulesManager.CanBeNextPart(lastPart, nodePart))
			{
				Debug.LogError("track part " + m_partNames[i] + " can't follow the previous part");
				continue;
			}
			exit = AddPart(partPrefab, exit).FindChild(C_EXIT_MARKER_NAME);
			lastPart = nodePart;
		}

		// The vehicle loader hears which track (numbered from 1) is now laid, e.g. to dress the vehicles for its world.
		CEIVehicleLoader vehicleLoader = Singleton<CEIVehicleLoader>.Instance;
		if (vehicleLoader != null)
		{
			vehicleLoader.OnTrackLoaded(Singleton<CESceneManager>.Instance.GetTrackIdx());
		}

		CECollectiblesManager collectibles = Singleton<CECollectiblesManager>.Instance;
		if (collectibles != null)
		{
			collectibles.LoadCollectiblePrefabs();
		}

		CEMeshMergeManager meshMergeManager = Singleton<CEMeshMergeManager>.Instance;
		if (meshMergeManager != null)
		{
			meshMergeManager.MergeMeshes();
		}
	}

	#endregion

	#region private methods

	private Transform AddPart(GameObject prefab, Transform place)
	{
		Transform part = ((GameObject)Instantiate(prefab, place.position, place.rotation)).transform;
		part.parent = transform;
		return part;
	}

	#endregion
}
