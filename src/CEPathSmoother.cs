using UnityEngine;

public class CEPathSmoother : MonoBehaviour
{
	[SerializeField]
	private float				m_straightAllowedDistance = 20f;
	[SerializeField]
	private float				m_allowedDistanceSmoothCoef = 1f;

	/// <summary>
	/// Nodes are moved in place, and a node counts as straight only when its allowedDistance
	/// exactly equals m_straightAllowedDistance. Arrays shorter than 3 skip the main loop.
	/// </summary>
	public void SmoothPath(CEAstarNodeSimple[] road)
	{	
		// Keep track of which node is the start of a straight section.
		int straightRoadStartNodeIdx = -1;
		
		// For making the path a continuous curve, this is the offset from normal the next point needs obey.
		// Used to keep track of if the curve broke off from the outside or inside last time to keep using that side.
		float curveOffsetCoef = 0f; 

		// The loop stops two short of the end because each step reads road[i + 1] and road[i + 2].
		for (int i = 0; i < road.Length - 2; ++i)
		{
			// Check if we are on a straight section of road.
			if (road[i].allowedDistance == m_straightAllowedDistance)
			{
				// Smooth out the curve a bit more by using the new angle to offset the next point from normal.
				if (curveOffsetCoef != 0f)
				{
					// Cross product of next point and current point to get the "right" direction of the upcoming curve, then normalize.
					Vector3 crossProduct = Vector3.Cross(road[i + 1].position - road[i].position, Vector3.up);
					// This reads road[i - 1]. At i = 0 curveOffsetCoef is still 0, so this branch
					// cannot run there.
					Vector3 curveOffset = crossProduct.normalized * road[i - 1].allowedDistance * m_allowedDistanceSmoothCoef;

					// If the curve was negative, reverse it.
					if (curveOffsetCoef < 0f)
						curveOffset *= -1;

					road[i].position += curveOffset;
					
					curveOffsetCoef = 0f;
				}
				
				// If this is the start of a straight section, keep track of where it is since it will need redistribute agents later on.
				if (straightRoadStartNodeIdx < 0)
				{
					straightRoadStartNodeIdx = i;
				}
			}
			else	// Not in a straight section.
			{
				Vector3 vectorCurrentToNext = road[i + 1].position - road[i].position;
				float distanceToNextPoint = vectorCurrentToNext.magnitude;

				// Check if we are in a consecutive curve. If not, we will smooth out just this one curve.
				float leftOrRight = Utils.GetLeftCoef2D(road[i].position, road[i + 1].position, road[i + 2].position);
				// A bend counts as a real curve only when the side measure exceeds half the
				// current segment length. For a 10-unit segment that threshold is 5.
				bool isFollowedByCurve = (Mathf.Abs(leftOrRight) > distanceToNextPoint * 0.5f);

				// Redistribute agents along previous straight section
				if (straightRoadStartNodeIdx >= 0)
				{
					// Redistribute agents along the straight section if
					// it has at least 3 nodes to be redistributed
					if (i - 1 > straightRoadStartNodeIdx + 1)
					{
						// The straight run is only re-spaced when a curve follows. Otherwise its
						// start index is simply dropped.
						if (isFollowedByCurve)
						{
							// Get directional vector along the straight section and normalize.
							Vector3 straightSectionDirection = road[i - 1].position - road[straightRoadStartNodeIdx].position;
							Vector3 straightSectionDirectionRight = Vector3.Cross(straightSectionDirection, Vector3.up);
							Vector3 straightSectionRightNormalized = straightSectionDirectionRight.normalized;
							
							// Generate the curve offset vector.
							Vector3 curveOffset = straightSectionRightNormalized * road[i].allowedDistance * m_allowedDistanceSmoothCoef;

							// If on the left side of the road, reverse the offset.
							if (leftOrRight < 0f)
								curveOffset *= -1;
							
							// Gets the total offset between the end of the straight section, and the start of the upcoming curve.
							Vector3 difference = Vector3.Dot(straightSectionRightNormalized, straightSectionDirection + curveOffset) * straightSectionRightNormalized / (i - 1 - straightRoadStartNodeIdx);
							
							// Node j is shifted by j - start steps, so the shift grows linearly
							// along the run and the start node stays fixed.
							for (int j = straightRoadStartNodeIdx + 1; j < i; ++j)
							{
								road[j].position += difference * (j - straightRoadStartNodeIdx);
							}
						}
					}
					
					// Any curve node closes the pending straight run, whether or not it was
					// re-spaced.
					straightRoadStartNodeIdx = -1;
				}
				
				if (isFollowedByCurve)
				{
					Vector3 crossProduct = Vector3.Cross(vectorCurrentToNext, Vector3.up);
					Vector3 curveOffset = crossProduct.normalized * road[i].allowedDistance * m_allowedDistanceSmoothCoef;
					
					if (leftOrRight < 0f)
						curveOffset *= -1;
					
					// Only the sign is kept, so the next straight node continues the offset on the
					// same side.
					curveOffsetCoef = Mathf.Sign(leftOrRight);
					road[i].position += curveOffset;
				}
				else
				{
					curveOffsetCoef = 0f;
				}
			}
        }
		
		
		// Redistribute agents if there is a straight section at the end of the path.
		if (straightRoadStartNodeIdx >= 0)
		{
			// j is Length - 3, the last index the main loop visited.
			int j = road.Length - 2 - 1;
			if (j - 1 > straightRoadStartNodeIdx + 1)
			{
				Vector3 straightSectionDirectionRight = Vector3.Cross(road[j - 1].position - road[straightRoadStartNodeIdx + 1].position, Vector3.up);
				Vector3 straightSectionRightNormalized = straightSectionDirectionRight.normalized;
				
				float distanceToStart = Vector3.Dot(straightSectionRightNormalized, road[j - 1].position - road[straightRoadStartNodeIdx].position);
				
				if (distanceToStart != 0)
				{
					Vector3 difference = distanceToStart * straightSectionRightNormalized / (j - 1 - straightRoadStartNodeIdx);
					
					// Here the shift shrinks toward the end. Node j moves by one step and earlier
					// nodes by more.
					for (int i = straightRoadStartNodeIdx + 1; i < j + 1; ++i)
					{
						road[i].position -= difference * (j - i + 1);
					}
				}
			}
		}
	}
	
	[SerializeField]
    private PathSmoothType m_pathSmooth;
	
	/// <summary>
	/// This setting is serialized here, but SmoothPath never reads it.
	/// </summary>
	public enum PathSmoothType
    {
        NONE,
        TAKE_INNER_TURN,
    }
}
