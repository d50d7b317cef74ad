/// <summary>
/// Pool of road steps shared by every agent of a pathfinding manager.
/// </summary>
public class CEAStarNodeSimplePool : TObjectPool<CEAstarNodeSimple>
{
	public CEAStarNodeSimplePool(int size)
		: base(size)
	{
		SetSize(size);
	}

	protected override void Fill()
	{
		for (int i = 0; i < GetSize(); i++)
		{
			m_availableObjects.Add(new CEAstarNodeSimple());
		}
	}
}
