using UnityEngine;

/**
 * Icon to display on minimap.
 */
public class CEMinimapIcon : FlashReadyMonoBehaviour 
{
	/**
	 * Cached transform version.
	 */
	public Transform m_transform;
	/**
	 * Linked car.
	 */
	public CEVehicle m_linkedCar;	

	/**
	 * To be called once when the component is created.
	 */
	public override void InitializeComponent()
	{
		m_transform = transform;
	}

	/**
	 * When the component is destroyed.
	 */
	private void OnDestroy ()
	{
		// Releasing the linked car lets the vehicle be freed with the icon.
		m_transform = null;
		m_linkedCar = null;
	}

	/**
	 * Init the icon.
	 */
	public void Initialize(CEVehicle linkedCar)
	{
		// UpdateMinimap reads m_linkedCar every frame, so this must be set before the minimap
		// updates.
		m_linkedCar = linkedCar;
	}
}
