/*
 * Keeps this object alive across level loads until level index 2 loads.
 */
using UnityEngine;

public class LoadingObject : MonoBehaviour {
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	void OnLevelWasLoaded()
	{
		if (Application.loadedLevel == 2)
		{
			Destroy(gameObject);
		}
	}
}
