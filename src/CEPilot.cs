/*
 * Holds references to a pilot's material loader and animator, which are cleared on destroy.
 */
using UnityEngine;

public class CEPilot : MonoBehaviour
{
    public CEMaterialLoader m_materialLoader = null;
    public CEVehicleAnimator m_animator = null;

    void OnDestroy()
    {
        m_materialLoader = null;
        m_animator = null;
    }
}
