/*
 * Shared vehicle physics settings: layer numbers, a minimum wheel count, and surface types that
 * tie a physic material to throttle, steering and brake values. GetFieldFromMaterial resolves a
 * material to its surface type and caches the answer per material instance. InitializeComponent
 * must run first, because it creates that cache.
 */
using UnityEngine;
using System.Collections.Generic;

// A Singleton because i dont every want to have more than one instance of CEVehiclePhysicsManager
// Contains a common information for vehicles such as layers and fields
public class CEVehiclePhysicsManager : Singleton<CEVehiclePhysicsManager>
{
	[SerializeField]
	private int			m_roadLayer;
	[SerializeField]
	private int			m_wallLayer;
	[SerializeField]
	private int			m_carBodyLayer;
	[SerializeField]
	private int			m_carWheelLayer;
	[SerializeField]
	private int 		m_startTriggerLayer;
	
	[System.Serializable]
	public class FieldsType
	{
		public PhysicMaterial		material;
		public float				throttleHandicap 	= 1.0f;
		public float				steerHandicap		= 1.0f;
		public float				brakeForce			= 2.0f;
		
		~FieldsType()
		{
			material = null;
		}
	}

	[SerializeField]
	private FieldsType[]		m_fieldsType;
	private Dictionary<int, FieldsType>		m_materialIdToField;

	[SerializeField]
	private int 		m_minimumWheelsToBeInField = 3;
	
	public override void InitializeComponent()
	{
		m_materialIdToField = new Dictionary<int, FieldsType>();
	}

	public int MinimumWheelsToBeInField
	{
		get { return m_minimumWheelsToBeInField; }
	}
	
	public int RoadLayer
	{
		get { return m_roadLayer; }
	}
	
	public int WallLayer
	{
		get { return m_wallLayer; }
	}
	
	public int CarBodyLayer
	{
		get { return m_carBodyLayer; }
	}
	
	public int CarWheelLayer
	{
		get { return m_carWheelLayer; }
	}
	
	public int StartTriggerLayer
	{
		get { return m_startTriggerLayer; }
	}
	
	public FieldsType[] GetFieldsType()
	{
		return m_fieldsType;
	}
	
	public FieldsType GetFieldFromMaterial(PhysicMaterial physicMaterial)
	{
		FieldsType fieldFromMaterial = null;

		// The cache is keyed on instance ID, so each instanced copy of the same material gets its
		// own entry.
		if (m_materialIdToField.ContainsKey(physicMaterial.GetInstanceID()))
			return m_materialIdToField[physicMaterial.GetInstanceID()];
		
		if (fieldFromMaterial == null)
		{
			foreach (FieldsType fieldType in m_fieldsType)
			{
				// Matches by name after removing the " (Instance)" suffix Unity adds to instanced
				// materials; the first matching entry in the inspector array wins.
				if (fieldType.material.name == physicMaterial.name.Replace(" (Instance)", string.Empty))
				{
					m_materialIdToField.Add(physicMaterial.GetInstanceID(), fieldType);
					return fieldType;
				}
			}
		}

		// A material with no match is cached as null, so later lookups for it skip the name search
		// and return null.
		if (fieldFromMaterial == null)
			m_materialIdToField.Add(physicMaterial.GetInstanceID(), null);
		
		return fieldFromMaterial;
	}

	private void OnDestroy()
	{
		for (int i = 0; i < m_fieldsType.Length; ++i)
			m_fieldsType[i] = null;
		m_fieldsType = null;

		if (m_materialIdToField != null)
		{
			m_materialIdToField.Clear();
			m_materialIdToField = null;
		}
	}
}
