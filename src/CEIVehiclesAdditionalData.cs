using UnityEngine;

/**
 * Used by order handler to compute some additional data for the AI.
 * */
public abstract class CEIVehiclesAdditionalData : Singleton<CEIVehiclesAdditionalData> {

}
