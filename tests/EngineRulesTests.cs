/*
 * Builds single engine pieces directly and checks them against hand-worked numbers. The pieces are
 * the waypoint map, the path smoother, the track-part chaining rule, the node pool, ambient
 * sounds, the UV changer, the minimap, the sound slots and the plane constraint. Private fields
 * are set through SetField, and frames are stepped with EngineHost.Frame or EngineHost.Run.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the race's AI and track generator rest on: the waypoint map, the path smoother,
/// the parts chaining rule and the pools; and the helpers and sounds built directly.
/// </summary>
public class EngineRulesTests : EngineTest
{
	/// <summary>
	/// Node i gets id i and an allowed distance of 5 + i, so node 1 has 6.
	/// </summary>
	CEVehicleSimplePathfindingMap MakeMap(bool looping, params Vector3[] positions)
	{
		CEVehicleSimpleWaypointNode[] nodes = new CEVehicleSimpleWaypointNode[positions.Length];
		for (int i = 0; i < positions.Length; ++i)
			nodes[i] = new CEVehicleSimpleWaypointNode(i, positions[i], 5f + i);
		CEVehicleSimplePathfindingMap map = new GameObject("map").AddComponent<CEVehicleSimplePathfindingMap>();
		SetField(map, "m_pathfindingNodes", nodes);
		SetField(map, "m_isLooping", looping);
		return map;
	}

	[Fact]
	public void WaypointMapFindsClosestNodeWithinTheIdCap()
	{
		// With no cap (-1), the point (1, 0, 19) is closest to node 2. A cap of 1 or 0 limits the
		// answer to ids at or below it.
		CEVehicleSimplePathfindingMap map = MakeMap(true, new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(0, 0, 20));
		Assert.Equal(2, map.GetClosestNode(new Vector3(1, 0, 19), 0, -1).id);
		Assert.Equal(1, map.GetClosestNode(new Vector3(1, 0, 19), 0, 1).id);
		Assert.Equal(0, map.GetClosestNode(new Vector3(1, 0, 19), 0, 0).id);
	}

	[Fact]
	public void WaypointMapNextNodesLoopOnlyWhenLooping()
	{
		CEAStarNodeSimplePool pool = new CEAStarNodeSimplePool(8);
		CEAstarNodeSimple[] road = new CEAstarNodeSimple[3];
		CEVehicleSimplePathfindingMap looping = MakeMap(true, new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(0, 0, 20));
		// Starting at node 2, a looping map wraps to 0 and then 1, using three pool nodes. The
		// open map started at 1 would need index 3 and throws.
		looping.GetNextNodes(2, road, pool);
		Assert.Equal(new[] { 2, 0, 1 }, System.Array.ConvertAll(road, n => n.pathfindingNodeID));
		Assert.Equal(new Vector3(0, 0, 10), road[2].position);
		Assert.Equal(6f, road[2].allowedDistance);
		Assert.Equal(3, pool.GetAllocatedCount());
		Assert.Equal(new Vector3(0, 0, 0), looping.GetNextNodePosition(2));

		CEVehicleSimplePathfindingMap open = MakeMap(false, new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(0, 0, 20));
		Assert.Throws<System.IndexOutOfRangeException>(() => open.GetNextNodes(1, road, pool));
	}

	[Fact]
	public void WaypointMapDistancesIncludeTheWayBackToTheFirstNode()
	{
		// The map is not looping, yet the last entry, 30, is the distance from (0, 0, 30) back to
		// the first node.
		CEVehicleSimplePathfindingMap map = MakeMap(false, new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(0, 0, 30));
		map.InitDistanceBetweenNodes();
		Assert.Equal(new[] { 10f, 20f, 30f }, map.m_distanceBetweenNodes);
	}

	CEAstarNodeSimple Node(float x, float z, float allowed)
	{
		CEAstarNodeSimple n = new CEAstarNodeSimple();
		n.Init(new Vector3(x, 0, z), 0, allowed);
		return n;
	}

	[Fact]
	public void PathSmootherPushesACurveNodeOutwardAndLeavesAStraightAlone()
	{
		CEPathSmoother smoother = new GameObject("smoother").AddComponent<CEPathSmoother>();
		// Straight nodes (allowed distance 20) with no curve after them stay where they are.
		CEAstarNodeSimple[] straight = { Node(0, 0, 20), Node(0, 10, 20), Node(0, 20, 20), Node(0, 30, 20) };
		smoother.SmoothPath(straight);
		Assert.Equal(new Vector3(0, 0, 10), straight[1].position);

		// A node before a sharp left turn moves by its allowed distance to the inside of the turn.
		CEAstarNodeSimple[] curve = { Node(0, 0, 4), Node(0, 10, 4), Node(-10, 10, 4) };
		// The node before the left turn at (0, 0, 0) moves to (-4, 0, 0), which is its allowed
		// distance of 4. The turning node itself stays put.
		smoother.SmoothPath(curve);
		Assert.Equal(new Vector3(-4, 0, 0), curve[0].position);
		Assert.Equal(new Vector3(0, 0, 10), curve[1].position);
	}

	NCTrackNodePart Part(int entryLanes, int entrySlope, int exitLanes, int exitSlope)
	{
		NCTrackNodePart part = new GameObject("part").AddComponent<NCTrackNodePart>();
		part.m_entryParameters.m_lanesType = entryLanes;
		part.m_entryParameters.m_inclinationType = entrySlope;
		part.m_exitParameters.m_lanesType = exitLanes;
		part.m_exitParameters.m_inclinationType = exitSlope;
		return part;
	}

	[Fact]
	public void RulesChainAPartOnlyWhenItsEntryMatchesThePreviousExit()
	{
		// A null previous part accepts any part. Otherwise both the lane type and the slope of the
		// entry must equal the previous exit, and a mismatch in either one is refused.
		NCRulesManager rules = new GameObject("rules").AddComponent<NCRulesManager>();
		NCTrackNodePart first = Part(0, 0, 2, 1);
		Assert.True(rules.CanBeNextPart(null, first));
		Assert.True(rules.CanBeNextPart(first, Part(2, 1, 0, 0)));
		Assert.False(rules.CanBeNextPart(first, Part(2, 0, 2, 1)));
		Assert.False(rules.CanBeNextPart(first, Part(1, 1, 2, 1)));
	}

	[Fact]
	public void PoolHandsOutItsObjectsThenNothingAndTakesThemBack()
	{
		// The pool holds two nodes. Three releases follow, one of them a node the pool handed out
		// and two made outside it. Afterwards the count is 0 and the next allocations give b, then
		// a, then null, so the third release is never handed out.
		CEAStarNodeSimplePool pool = new CEAStarNodeSimplePool(2);
		CEAstarNodeSimple a = pool.Allocate();
		Assert.NotNull(a);
		Assert.NotNull(pool.Allocate());
		Assert.Null(pool.Allocate());
		Assert.Equal(2, pool.GetAllocatedCount());
		CEAstarNodeSimple b = new CEAstarNodeSimple();
		pool.Release(a);
		pool.Release(b);
		pool.Release(new CEAstarNodeSimple());
		Assert.Equal(0, pool.GetAllocatedCount());
		Assert.Same(b, pool.Allocate());
		Assert.Same(a, pool.Allocate());
		Assert.Null(pool.Allocate());
	}

	[Fact]
	public void AmbientSoundDestroyedLeavesTheListSoPauseStillWorks()
	{
		// The static list is set to null here because it outlives single tests. One frame is
		// needed for the new sound to add itself.
		CEAmbientSound.s_ambientSounds = null;
		GameObject birds = new GameObject("Birds");
		birds.AddComponent<AudioSource>();
		birds.AddComponent<CEAmbientSound>();
		EngineHost.Frame();
		Assert.Single(CEAmbientSound.s_ambientSounds);
		Object.DestroyImmediate(birds);
		CEAmbientSound.StopAmbientSounds();
		CEAmbientSound.ResumeAmbientSounds();
		Assert.Empty(CEAmbientSound.s_ambientSounds);
	}

	[Fact]
	public void UvChangerKeepsTheSharedMeshAndGivesTheSameUvsTwice()
	{
		Mesh shared = new Mesh();
		shared.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
		Vector2[] half = { new Vector2(0.5f, 0), new Vector2(1, 0), new Vector2(0.5f, 1), new Vector2(1, 1) };
		MeshFilter[] filters = new MeshFilter[2];
		CEButtonUvChanger[] changers = new CEButtonUvChanger[2];
		for (int i = 0; i < 2; ++i)
		{
			GameObject button = new GameObject("button" + i);
			button.AddComponent<MeshRenderer>();
			filters[i] = button.AddComponent<MeshFilter>();
			filters[i].sharedMesh = shared;
			changers[i] = button.AddComponent<CEButtonUvChanger>();
			// The rect keeps the right half, so u goes from 0 to 0.5 and from 1 to 1. A third
			// Display must not halve the values again, and the shared mesh keeps (0, 0).
			changers[i].m_buttonPartToDisplay = new Rect(0.5f, 0f, 0.5f, 1f);
		}
		changers[0].Display();
		changers[1].Display();
		changers[0].Display();
		Assert.Equal(half, filters[0].sharedMesh.uv);
		Assert.Equal(half, filters[1].sharedMesh.uv);
		Assert.Equal(new Vector2(0, 0), shared.uv[0]);
	}

	Vector3 MinimapIconStart(CEStraightMinimap.Direction direction)
	{
		UIButton line = new GameObject("line").AddComponent<UIButton>();
		line.transform.position = new Vector3(10, 20, 0);
		line.width = 8f;
		line.height = 4f;
		GameObject icon = EngineHost.NewPrefab(() => new GameObject("Icon" + direction).AddComponent<CEMinimapIcon>().gameObject);
		CEStraightMinimap minimap = new GameObject("minimap").AddComponent<CEStraightMinimap>();
		SetField(minimap, "m_lineButton", line);
		SetField(minimap, "m_lineDirection", direction);
		minimap.m_playerIconPrefab = icon;
		// One null vehicle slot yields one player icon.
		minimap.Initialize(new CEVehicle[1], null, 1);
		return GameObject.Find("Icon" + direction + "(Clone)").transform.position;
	}

	[Fact]
	public void MinimapReversedDirectionsStartTheIconsAtTheirEnd()
	{
		GameObject checkpoints = new GameObject("checkpoints");
		// The checkpoints are put in while the object is inactive and are already there when it is
		// activated.
		checkpoints.SetActive(false);
		CECheckpointsContainer container = checkpoints.AddComponent<CECheckpointsContainer>();
		SetField(container, "m_checkpointsPosition", new[] {
			new CECheckpointsContainer.RunTimeCheckpoint(0, new Vector3(0, 0, 0)),
			new CECheckpointsContainer.RunTimeCheckpoint(1, new Vector3(0, 0, 100)) });
		checkpoints.SetActive(true);
		// The line is 8 wide and 4 high around (10, 20). Top-to-bottom starts the icon at y 20 +
		// 4/2 = 22, and right-to-left starts it at x 10 + 8/2 = 14, both at z -0.1.
		Assert.Equal(new Vector3(10, 22, -0.1f), MinimapIconStart(CEStraightMinimap.Direction.TOP_TO_BOTTOM));
		Assert.Equal(new Vector3(14, 20, -0.1f), MinimapIconStart(CEStraightMinimap.Direction.RIGHT_TO_LEFT));
	}

	[Fact]
	public void SoundFxTakesAnIdleSlotWhenTheLastOneIsBusy()
	{
		// At 1000 samples per second, the short clip lasts 0.1 s and the long clip lasts 10 s, so
		// only the short clip has ended after 0.5 s.
		AudioClip shortClip = AudioClip.Create("Short", 100, 1, 1000, false);
		AudioClip longClip = AudioClip.Create("Long", 10000, 1, 1000, false);
		CEVehicleSoundFxManager fx = new GameObject("car").AddComponent<CEVehicleSoundFxManager>();
		SetField(fx, "m_sounds", new[] { shortClip, longClip });
		SetField(fx, "m_soundName", new[] { "Short", "Long" });
		SetField(fx, "m_soundVolumes", new[] { 1f, 1f });
		Assert.True(fx.PlaySound(0, false));
		Assert.True(fx.PlaySound(1, false));
		EngineHost.Run(0.5f);
		// The short sound has ended on its slot; the long one still plays on the last used slot.
		Assert.True(fx.PlaySound(0, false));
		AudioSource[] sources = fx.GetComponentsInChildren<AudioSource>();
		Assert.True(System.Array.TrueForAll(sources, s => s.isPlaying));
	}

	[Fact]
	public void ConstraintPlaneHoldsXAndYOnPlanesThroughTheObject()
	{
		GameObject panel = new GameObject("panel");
		panel.transform.position = new Vector3(5, 3, 7);
		CustomConstraintPlane constraint = panel.AddComponent<CustomConstraintPlane>();
		constraint.X = true;
		constraint.Y = true;
		panel.transform.position = new Vector3(8, 6, 9);
		EngineHost.Frame();
		// X and Y are held at the position the object had when the component was added, while Z
		// follows the move to 9.
		Assert.Equal(new Vector3(5, 3, 9), panel.transform.position);
	}
}
