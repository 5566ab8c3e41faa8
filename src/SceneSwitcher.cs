/*
 * Button handlers that push named scenes onto SceneStack or reload the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/************************ SCENE SWITCHER ************************/

public class SceneSwitcher : MonoBehaviour
{
	public void OpenMenu()
	{
		SceneStack.PushScene ("Menu");
	}

	public void OpenOptions()
	{
		SceneStack.PushScene ("Options");
	}

	public void OpenCashier()
	{		
		// IAP variation 1 gets the Cashier2 scene; every other configuration gets Cashier.
		if (AppConfig.usesIAPVariation1)
		{
			SceneStack.PushScene ("Cashier2");
		}
		else
		{
			SceneStack.PushScene ("Cashier");
		}
	}

	public void OpenRankings()
	{
		SceneStack.PushScene ("Rankings");
	}

	public void OpenOnlineProfile()
	{
		SceneStack.PushScene ("OnlineProfile");
	}

	public void Reload()
	{
		SceneStack.ReloadScene();
	}



}
