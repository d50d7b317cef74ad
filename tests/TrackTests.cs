/*
 * Checks that TGTrackContainer builds a track from named part prefabs. Part registers each prefab
 * with lane types at its entry and exit and an exit marker at its length. LoadTrack then places
 * each accepted part at the previous part's exit, and a part whose entry lanes don't match the
 * previous exit is refused with a printed line.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TrackTests : EngineTest
{
	/// <summary>
	/// The exit marker at z = length is where the next part starts.
	/// </summary>
	static void Part(string name, int entryLanes, int exitLanes, float length)
	{
		Resources.Register("Track Parts/" + name, EngineHost.NewPrefab(() =>
		{
			GameObject part = new GameObject(name);
			NCTrackNodePart node = part.AddComponent<NCTrackNodePart>();
			node.m_entryParameters.m_lanesType = entryLanes;
			node.m_exitParameters.m_lanesType = exitLanes;
			GameObject exit = new GameObject(TGTrackContainer.C_EXIT_MARKER_NAME);
			exit.transform.parent = part.transform;
			exit.transform.localPosition = new Vector3(0, 0, length);
			return part;
		}));
	}

	[Fact]
	public void LoadTrackChainsThePartsEndToEndAndRefusesOneThatMayNotFollow()
	{
		// LoadTrack also needs a registered starting line prefab carrying a starting positions
		// container.
		Resources.Register("Starting line/StartingLine", EngineHost.NewPrefab(() =>
		{
			GameObject line = new GameObject("StartingLine");
			line.AddComponent<CEStartingPositionsContainer>();
			return line;
		}));
		Part("Straight", 0, 0, 50);
		Part("Narrowing", 0, 1, 20);
		Part("Narrow", 1, 1, 10);
		new GameObject("GameManager").AddComponent<CEGameManager>();
		new GameObject("Rules").AddComponent<NCRulesManager>();
		List<string> log = new List<string>();
		// Captures printed lines during the load to check the refusal; output goes back to the
		// console after the load.
		EngineHost.Output = log.Add;

		TGTrackContainer track = new GameObject("Track").AddComponent<TGTrackContainer>();
		// Narrow's entry of 1 can't follow Straight's exit of 0, so it is refused. Narrowing (0 to
		// 1) then follows Straight, and the last Narrow follows Narrowing.
		SetField(track, "m_partNames", new[] { "Straight", "Narrow", "Narrowing", "Narrow" });
		track.transform.position = new Vector3(5, 0, 0);
		track.LoadTrack();
		EngineHost.Output = System.Console.WriteLine;

		Assert.NotNull(track.m_startingPositions);
		List<string> parts = new List<string>();
		List<float> starts = new List<float>();
		foreach (Transform child in track.transform)
			if (child.GetComponent<NCTrackNodePart>() != null)
			{
				parts.Add(child.name);
				starts.Add(child.position.z);
			}
		Assert.Equal(new[] { "Straight(Clone)", "Narrowing(Clone)", "Narrow(Clone)" }, parts);
		// Parts are chained by length: Straight starts at 0, Narrowing at 0 + 50 = 50, and Narrow
		// at 50 + 20 = 70. The track's x offset of 5 doesn't affect z.
		Assert.Equal(new[] { 0f, 50f, 70f }, starts);
		// Exactly one refusal line is printed for the misplaced Narrow.
		Assert.Single(log, l => l.Contains("Narrow can't follow"));
	}
}
