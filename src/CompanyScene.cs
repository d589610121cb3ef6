/*
 * Shows the splash for 1.5 seconds, then loads IntroScene asynchronously, holding activation until
 * loading reaches 0.9 progress and releasing it then.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class CompanyScene : SceneSingleton<CompanyScene> 
{
    private void Awake()
    {
    }

	private void Start () 
    {
        StartCoroutine(AsynchronousLoad("IntroScene"));
	}

    private IEnumerator AsynchronousLoad(string scene)
    {
        yield return new WaitForSeconds(1.5f);

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(scene);
        asyncLoad.allowSceneActivation = false;


        while (!asyncLoad.isDone)
        {
            if (asyncLoad.progress == 0.9f)
            {
                asyncLoad.allowSceneActivation = true;
            }
            yield return null;
        }
    }
}
