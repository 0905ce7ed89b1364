/*
 * Editor-style viewer for previewing cutscene scenes one at a time. It lists every .unity file in
 * a folder as a button. A click waits half a real second, then loads that scene additively and
 * unloads the previous one. When the requested scene finishes loading, it registers a finished
 * callback on the scene's CutsceneController. Because of that callback, the controller does not
 * load the next scene, and the list comes back when the cutscene ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class CutsceneViewer : MonoBehaviour
{
    public bool hideUiWhilePlaying = true;

    private List<string> sceneNames;
    private string _activeSceneName;
    private AsyncOperation _loadingOp;
    private CutsceneController _currController;
    private bool _isPlaying;

    private void Start()
    {
        var data = DataManager.Instance.areaLevelData;
        // The folder is read from disk under "Assets/", so the list comes from project files on
        // disk.
        UpdateSceneNames(data.cutscenePath);

        SceneManager.sceneLoaded += OnSceneLoaded;

        Camera.main.clearFlags = CameraClearFlags.SolidColor;
        Camera.main.backgroundColor = Color.blue;
    }

    private void UpdateSceneNames(string path)
    {
        sceneNames = new List<string>();

        var dirInfo = new DirectoryInfo("Assets/" + path);
        FileInfo[] info = dirInfo.GetFiles();
        foreach (FileInfo f in info)
        {
            if (f.Extension == ".unity")
            {
                // For example, "Intro.unity" becomes "Intro".
                sceneNames.Add(f.Name.Replace(".unity", string.Empty));
            }
        }
    }

    private void OnGUI()
    {
        if (hideUiWhilePlaying && _isPlaying)
            return;

        // Each row is 20 units high, with a 150-wide label and a Play button to its right; the
        // header sits at y=0, so the first scene row is at y=20 and the second at y=40.
        var r = new Rect(0.0f, 0.0f, 150.0f, 20.0f);
        GUI.Label(r, "Animated Cutscenes:");

        r.y += r.height;
        var x = 20.0f;
        r.x = x;
        foreach (var sceneName in sceneNames)
        {
            GUI.Label(r, sceneName);

            r.x += r.width;
            if (GUI.Button(r, "Play"))
            {
                StartCoroutine(DelayLoadCutscene(sceneName));
            }

            r.x = x;
            r.y += r.height;
        }
        if (_activeSceneName != null)
        {
            r.x = 0.0f;
            GUI.Label(r, "Current: " + _activeSceneName);
        }
    }

    private void OpenCutscene(string sceneName)
    {
        // A request made while the previous load is still running is dropped, not queued.
        if (_loadingOp != null && !_loadingOp.isDone)
        {
            Debug.Log("Can't open scene while still loading");
            return;
        }

        if (_activeSceneName != null)
        {
            Debug.Log("Unloading previous scene " + _activeSceneName);
            // The unload is not awaited before the new load starts.
            SceneManager.UnloadSceneAsync(_activeSceneName);
        }

        Debug.Log("Loading new scene " + sceneName);
        _activeSceneName = sceneName;
        _loadingOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("Scene loaded " + scene.name);
        // Loads of any scene other than the last requested one are ignored.
        if (scene.name != _activeSceneName)
            return;

        _currController = FindObjectOfType<CutsceneController>();
        if (_currController != null)
        {
            _isPlaying = true;
            // This callback makes the controller's finish call OnCutsceneFinished instead of
            // loading the next scene.
            _currController.SetFinishedCallback(OnCutsceneFinished);
        }
    }

    private void OnCutsceneFinished()
    {
        _isPlaying = false;
        Debug.Log("Cutscene finished");
    }

    private IEnumerator DelayLoadCutscene(string sceneName)
    {
        if (GameManager.S.showCutsceneTimeCode)
            MenuManager.S.GetSubtitleUI().ShowTutorialText("Stopped");

        // Real time is used, so the delay does not depend on Time.timeScale.
        yield return new WaitForSecondsRealtime(.5f);
        OpenCutscene(sceneName);
    }
}
