using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Screen shown while a level loads. It survives the scene change, calls the finish callback once
/// the new scene is loaded and then removes itself.
/// </summary>
public class LoadingScreenUI : MonoBehaviour
{
    Action _finishCallback;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void SetFinishCallback(Action finishCallback)
    {
        _finishCallback = finishCallback;
    }

    public Coroutine LoadScene(string sceneName)
    {
        return StartCoroutine(DoLoadScene(SceneManager.LoadSceneAsync(sceneName)));
    }

    public Coroutine LoadScene(int sceneBuildIndex)
    {
        return StartCoroutine(DoLoadScene(SceneManager.LoadSceneAsync(sceneBuildIndex)));
    }

    IEnumerator DoLoadScene(AsyncOperation loadOperation)
    {
        while (!loadOperation.isDone)
        {
            yield return null;
        }

        if (_finishCallback != null)
        {
            _finishCallback();
        }
        Destroy(gameObject);
    }
}
