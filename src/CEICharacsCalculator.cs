using UnityEngine;

/**
* Used by any order handler to calcule speed and acc idx of vehicles based on their characteristics
*/
public abstract class CEICharacsCalculator : Singleton<CEICharacsCalculator> {
	
	#region abstract and virtual methods
	
    /**
	 * Compute speed idx of vehicle based on its infos
	 * 
	 * @return index of speed line
	 */
	public abstract int GetSpeedIdx();
	
	/**
	 * Compute acceleration idx of vehicle based on its infos
	 * 
	 * @return index of acceleration line
	 */
	public abstract int GetAccIdx();
	
	#endregion

}
