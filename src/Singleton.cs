/*
 * Static access point: the first read finds a scene object of type T and caches it, and the setter
 * replaces the cached instance.
 */
using UnityEngine;

public abstract class Singleton<T> : FlashReadyMonoBehaviour where T : FlashReadyMonoBehaviour
{
	protected static T	s_mbInstance;
	
	protected Singleton() {}
	
	public static T Instance
	{
		get
		{
			if  (s_mbInstance == null) 
			{
				s_mbInstance = (T)FindObjectOfType(typeof(T));
			}
			return s_mbInstance;
		}
		set
		{
			s_mbInstance = value;
		}
	}
}
