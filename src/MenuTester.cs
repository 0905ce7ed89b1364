using System.Collections;
using UnityEngine;

//========
// OBSOLETE
//========

/// <summary>
/// Menu tester.
/// Add to scene to test a Menu w/o having to go through the game
/// </summary>
public class MenuTester : MonoBehaviour
{
	public GameObject gameManagerPrefab;
	public GameObject guiDisplayPrefab;

	public GameObject menuToTest;
	public GameObject objectToTest;

	/// <summary>
	/// Checks for the GameManager (creates one if needed)
	/// Then calls the Menu to open in it's GameObject
	/// </summary>
	void Awake ()
	{
		// Tell code we are in MenuTest mode
		MenuManager.isMenuTestMode = true;

		// Need GameManager, BUT we want no part of the initialization logic
		// So just create the components to not trigger logic
		// And in OnDestroy() destroy the GameManager So we don't have multiple running
		Debug.Log (name + ": Adding GameManager to scene for testing");
		// Spawned from a prefab, then destroyed in OnDestroy so only one GameManager runs after
		// the test ends.
		GameObject go = Instantiate<GameObject> (gameManagerPrefab);
		// Suffixing the tester's name makes test copies easy to tell apart in the hierarchy.
		go.name = gameManagerPrefab.name + "_" + name;
			
		// Need GameManager, BUT we want no part of the initialization logic
		// So just create the components to not trigger logic
		// And in OnDestroy() destroy the GameManager So we don't have multiple running
		go = Instantiate<GameObject> (guiDisplayPrefab);
		go.name = guiDisplayPrefab.name + "_" + name;

		// Disable BOTH to prep for turning them on later
		if (menuToTest != null)
		{
			// Deactivated now so it only turns on after the managers exist.
			menuToTest.SetActive(false);
		}

		if (objectToTest != null)
		{
			objectToTest.SetActive(false);
		}

		// Opening is deferred because the managers spawned above may not have initialized yet.
		StartCoroutine (WaitForGameManager ());
	}
		
	/// <summary>
	/// Delays to the end of the frame so the GameManager will have initialized
	/// Then turns on the Menu game object it should contain.
	/// </summary>
	IEnumerator WaitForGameManager ()
	{
		// Waiting to end of frame lets the managers' Awake and Start run before the menu opens.
		yield return new WaitForEndOfFrame();

		if (menuToTest != null)
		{
			// Because we disabled the object, we must integrate with the new system and Show()
			MenuManager.S.OpenMenu (menuToTest);
		}

		if (objectToTest != null)
		{
			objectToTest.SetActive (true);
		}
	}

	/// <summary>
	/// Cleans up the testing GameManager
	/// </summary>
	void OnDestroy ()
	{
		// Destroy the testing GameManager
		if (GameManager.S != null) DestroyImmediate (GameManager.S.gameObject);
		// DestroyImmediate tears down the managers at once, so the next scene won't find a stale
		// instance.
		if (GUIDisplayManager.S != null) DestroyImmediate (GUIDisplayManager.S.gameObject);
		// Reset last so the flag is cleared even if no managers were found.
		MenuManager.isMenuTestMode = false;
	}
}
