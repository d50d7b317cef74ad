// The race's ground: the worlds, the track parts, the starting line, the generated tracks (a rectangle loop
// with its waypoints, checkpoints and coins) and the coin.
using System.Collections.Generic;
using UnityEngine;
using static Example.Fields;

namespace Example
{
	public static class TrackPrefabs
	{
		const float C_STRAIGHT_LENGTH = 50f;
		const float C_ROAD_WIDTH = 16f;
		/// <summary>A corner is a square of this side: the road turns right on a quarter circle of half this radius.</summary>
		const float C_CORNER_SIZE = 30f;
		/// <summary>The generated layout: S a straight, R a right corner; it closes on itself at the starting line.</summary>
		const string C_LAYOUT = "SSSRSSRSSSRSSR";
		public const string C_COIN = "Collectibles/Coin";

		public static void Register()
		{
			Resources.Register("Track Parts/Straight", EngineHost.NewPrefab(() => Part("Straight", NCTrackParts.TrackType.STRAIGHT_3, new Vector3(C_ROAD_WIDTH, 1f, C_STRAIGHT_LENGTH), new Vector3(0f, 0f, C_STRAIGHT_LENGTH), 0f)));
			Resources.Register("Track Parts/CornerRight", EngineHost.NewPrefab(() => Part("CornerRight", NCTrackParts.TrackType.CURVED_3, new Vector3(C_CORNER_SIZE, 1f, C_CORNER_SIZE), new Vector3(C_CORNER_SIZE * 0.5f, 0f, C_CORNER_SIZE * 0.5f), 90f)));
			Resources.Register("Starting line/StartingLine", EngineHost.NewPrefab(StartingLine));
			Resources.Register(C_COIN, EngineHost.NewPrefab(Coin));
			Resources.Register("Collectibles/CoinFx", EngineHost.NewPrefab(() => {
				GameObject fx = new GameObject("CoinFx");
				fx.AddComponent<ParticleSystem>().playOnAwake = false;
				return fx;
			}));
			for (int i = 1; i <= 4; i++)
			{
				int n = i;
				Resources.Register("Worlds/World" + n, EngineHost.NewPrefab(() => World("World" + n)));
				Resources.Register("Generated Tracks/Track" + n, EngineHost.NewPrefab(() => Track("Track" + n)));
			}
		}

		/// <summary>A flat grass field under the whole track (slower than the road, so leaving the road costs time), its birds and its trees.</summary>
		static GameObject World(string name)
		{
			GameObject world = new GameObject(name);
			GameObject ground = Obj("Ground", world);
			ground.layer = RaceScene.C_ROAD_LAYER;
			ground.transform.localPosition = new Vector3(60f, -0.55f, 70f);
			BoxCollider box = ground.AddComponent<BoxCollider>();
			box.size = new Vector3(400f, 1f, 400f);
			box.sharedMaterial = new PhysicMaterial("Grass");
			ground.AddComponent<MeshRenderer>();
			Sound("Birds", world).gameObject.AddComponent<CEAmbientSound>();
			// Two trees inside the loop, shown from their quality up and drawn as one mesh.
			Mesh treeMesh = new Mesh { name = "Tree",
				vertices = new[] { new Vector3(-1f, 0f, -1f), new Vector3(1f, 0f, -1f), new Vector3(0f, 0f, 1f), new Vector3(0f, 4f, 0f) },
				uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 1f) },
				triangles = new[] { 0, 1, 2, 0, 3, 1, 1, 3, 2, 2, 3, 0 } };
			Material treeMaterial = new Material(Shader.Find("Diffuse")) { name = "Tree" };
			Vector3[] trees = { new Vector3(40f, 0f, 60f), new Vector3(80f, 0f, 100f) };
			for (int i = 0; i < trees.Length; i++)
			{
				GameObject tree = Obj("Tree" + i, world);
				tree.transform.localPosition = trees[i];
				tree.AddComponent<MeshFilter>().sharedMesh = treeMesh;
				tree.AddComponent<MeshRenderer>().sharedMaterial = treeMaterial;
				tree.AddComponent<CETrackRendererDisplayer>();
			}
			return world;
		}

		/// <summary>A flat road box from the part's root (its entry) to its "Exit" marker.</summary>
		static GameObject Part(string name, NCTrackParts.TrackType type, Vector3 size, Vector3 exit, float exitYaw)
		{
			GameObject part = new GameObject(name);
			part.layer = RaceScene.C_ROAD_LAYER;
			part.AddComponent<BoxCollider>().With("center", new Vector3(0f, -0.5f, size.z * 0.5f), "size", size);
			part.AddComponent<MeshRenderer>();
			NCTrackNodePart node = part.AddComponent<NCTrackNodePart>();
			node.m_type = type;
			node.m_entryParameters.m_lanesType = node.m_exitParameters.m_lanesType = 3;
			Transform exitMarker = Obj(TGTrackContainer.C_EXIT_MARKER_NAME, part).transform;
			exitMarker.localPosition = exit;
			exitMarker.localRotation = Quaternion.Euler(0f, exitYaw, 0f);
			return part;
		}

		/// <summary>The line at the origin (a trigger across the road) and the grid behind it; the player takes the last slot, on pole.</summary>
		static GameObject StartingLine()
		{
			GameObject line = new GameObject("StartingLine");
			GameObject trigger = Obj("StartTrigger", line);
			trigger.AddComponent<BoxCollider>().With("isTrigger", true, "size", new Vector3(C_CORNER_SIZE, 4f, 1f));
			trigger.AddComponent<CEStartTrigger>();
			Vector3[] slots = { new Vector3(-3f, 0f, -10f), new Vector3(3f, 0f, -14f), new Vector3(-3f, 0f, -18f), new Vector3(3f, 0f, -6f) };
			CEStartingPosition[] positions = new CEStartingPosition[slots.Length];
			for (int i = 0; i < slots.Length; i++)
			{
				positions[i] = Add<CEStartingPosition>("StartingPosition" + i, line);
				positions[i].transform.localPosition = slots[i] + Vector3.up * VehiclePrefabs.C_REST_HEIGHT;
			}
			line.AddComponent<CEStartingPositionsContainer>().Set("m_startingPositions", positions);
			return line;
		}

		static GameObject Coin()
		{
			GameObject coin = new GameObject("Coin");
			coin.AddComponent<SphereCollider>().With("isTrigger", true, "radius", 1.5f);
			GameObject mesh = Obj("CoinMesh", coin);
			mesh.AddComponent<MeshRenderer>();
			CECollectible collectible = coin.AddComponent<CECollectible>();
			collectible.m_meshTransform = mesh.transform;
			mesh.AddComponent<CECollectibleMesh>().Set("m_parentCollectible", collectible);
			return coin;
		}

		/// <summary>
		/// What the track generator saved: the part names, and along the road's middle line the waypoints
		/// (one every ~10 m, narrower in the corners), the checkpoints (one every sixth waypoint) and the coins.
		/// </summary>
		static GameObject Track(string name)
		{
			List<Vector3> line = new List<Vector3>();
			List<float> widths = new List<float>();
			string[] parts = new string[C_LAYOUT.Length];
			Vector3 position = Vector3.zero, forward = Vector3.forward;
			for (int i = 0; i < C_LAYOUT.Length; i++)
			{
				Vector3 right = Vector3.Cross(Vector3.up, forward);
				if (C_LAYOUT[i] == 'S')
				{
					parts[i] = "Straight";
					for (int k = 1; k <= 5; k++)
					{
						line.Add(position + forward * (C_STRAIGHT_LENGTH * k / 5f));
						widths.Add(12f);
					}
					position += forward * C_STRAIGHT_LENGTH;
				}
				else
				{
					parts[i] = "CornerRight";
					float radius = C_CORNER_SIZE * 0.5f;
					Vector3 center = position + right * radius;
					for (int k = 1; k <= 4; k++)
					{
						float a = k * 22.5f * Mathf.Deg2Rad;
						line.Add(center - right * (Mathf.Cos(a) * radius) + forward * (Mathf.Sin(a) * radius));
						widths.Add(5f);
					}
					position = center + forward * radius;
					forward = right;
				}
			}

			GameObject track = new GameObject(name);
			CEVehicleSimpleWaypointNode[] nodes = new CEVehicleSimpleWaypointNode[line.Count];
			List<CECheckpointsContainer.RunTimeCheckpoint> checkpoints = new List<CECheckpointsContainer.RunTimeCheckpoint>();
			for (int i = 0; i < line.Count; i++)
			{
				Vector3 p = line[i] + Vector3.up * VehiclePrefabs.C_REST_HEIGHT;
				nodes[i] = new CEVehicleSimpleWaypointNode(i, p, widths[i]);
				if (i % 6 == 1)
					checkpoints.Add(new CECheckpointsContainer.RunTimeCheckpoint(checkpoints.Count, p));
			}
			CEVehicleSimplePathfindingMap map = track.AddComponent<CEVehicleSimplePathfindingMap>().With("m_pathfindingNodes", nodes);
			track.AddComponent<TGTrackContainer>().With("m_partNames", parts, "m_pathfindingMap", map);
			track.AddComponent<CECheckpointsContainer>().Set("m_checkpointsPosition", checkpoints.ToArray());
			// Coins: a row in the grid's right lane after the line, and a few on the far side.
			List<Vector3> coins = new List<Vector3>();
			for (int z = 40; z <= 100; z += 20)
				coins.Add(new Vector3(3f, 0.8f, z));
			for (int k = 0; k < 3; k++)
				coins.Add(line[32 + 4 * k] + Vector3.up * 0.8f);
			track.AddComponent<CECollectiblesManager>().With("m_collectiblePositions", coins.ToArray(), "m_collectibleFXPrefab", Resources.Load("Collectibles/CoinFx"));
			return track;
		}
	}
}
