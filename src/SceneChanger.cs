/*
 * Keeps the game's known scenes in the serialized allScenes list and switches, loads and unloads
 * them through Unity's SceneManager using coroutines. ChangeActiveScene pauses time, loads the
 * target through LoadingScene if needed, makes it active and raises events before and after the
 * switch. LoadScene and UnloadScene load or unload without changing the active scene. While a
 * switch or load runs, the IsSceneLoading flag and the stored coroutine handles make a new request
 * end at once with its callback. The first completed switch sets IsInitialized and raises
 * initializeEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneChanger : Singleton<SceneChanger>
{
    public    delegate void           ChangeActiveSceneHandler(SceneId newActiveScene);
    public    delegate void           SceneLoadingHandler(SceneId sceneId);
    public    delegate void           SceneUnloadHandler(SceneId unloadedSceneId);
    public enum                       SceneId
    {
        None,
        Menu,
        Main
    }
    [Serializable]
    public class SceneData
    {
        [SerializeField]
        private SceneId    _sceneId;
        [SerializeField]
        private string     _sceneName;
        [NonSerialized]
        public  Scene       scene;
        public SceneId         Id                      => _sceneId;
        public string          Name                    => _sceneName;
        /// <summary>
        /// Fixed to false, so a finished switch always sets Time.timeScale back to 1.
        /// </summary>
        public bool            StopTimeWhileOpen       => false;
        public bool            IsLoaded                => scene.IsValid() && scene.isLoaded;
        private const string   menuSceneName           = "Menu_Scene";
        private bool           _isMenuScene;
        /// <summary>
        /// Compared with menuSceneName on first read and cached after that.
        /// </summary>
        public  bool           IsMenuScene
        {
            get
            {
                if(!isMenuChecked)
                {
                    _isMenuScene = Name == menuSceneName;
                    isMenuChecked = true;
                }
                return _isMenuScene;
            }
        }
        private bool         isMenuChecked;
        /// <summary>
        /// Entries built from a Scene or a name keep SceneId None, since only serialized data sets
        /// _sceneId.
        /// </summary>
        public SceneData(Scene scene)
        {
            this.scene = scene;
            _sceneName = scene.name;
        }
        public SceneData(string sceneName)
        {
            _sceneName = sceneName;
        }
    }
    [SerializeField]
    private                 List<SceneData> allScenes;
    
    [Header("Отладка")]
    [SerializeField, ReadonlyInspector]
    private SceneData _curActiveScene;
    [SerializeField, ReadonlyInspector]
    private SceneData _targetActiveScene;
    public SceneData  CurActiveScene
    {
        get
        {
            return _curActiveScene;
        }
        set
        {
            _curActiveScene = value;
        }
    }
    public SceneData  TargetActiveScene
    {
        get
        {
            return _targetActiveScene;
        }
        set
        {
            _targetActiveScene = value;
        }
    }
    
    private SceneData _startScene;
    public  bool              IsInitialized            { get; private set; }
    public  bool              IsSceneLoading           { get; private set; }
    public  bool              IsSceneUnloading         { get; private set; }
    /// <summary>
    /// Number of UnloadingScene coroutines that have passed their not-loaded check and not yet
    /// finished.
    /// </summary>
    private int unloadingScenesCount;
    public  bool              IsActiveSceneChanging    { get; private set; }
    public  bool              HasMultipleLoadedScenes  => LoadedScenes.Count() > 1;
    public  static          event Action           initializeEvent;
    public  static          event ChangeActiveSceneHandler activeSceneChanging;
    public  static          event ChangeActiveSceneHandler activeSceneChanged;
    public  static          event SceneLoadingHandler       sceneLoadStartEvent;
    public  static          event SceneUnloadHandler        sceneUnloadedEvent;
    public  static          event Action           changeLoadingStateEvent;
    public  static          event Action           changeUnloadingStateEvent;
    /// <summary>
    /// A new list is built on every read, so each access scans allScenes again.
    /// </summary>
    public  List<SceneData>   LoadedScenes             => allScenes.Where(x => x.IsLoaded).ToList();
    public  List<SceneData>   AllScenes                => allScenes;
    public  SceneData         StartScene
    {
        get
        {
            return _startScene;
        }
        private set
        {
            _startScene = value;
        }
    }
    private Coroutine         sceneLoadingCor;
    private Coroutine         changeActiveSceneCor;
    
    /// <summary>
    /// Looking up the start scene appends an entry to allScenes if the list lacks one. Each entry
    /// whose scene the SceneManager knows gets bound, and the first one starts a switch. If that
    /// scene is already loaded, the Additive switch needs no loading and finishes before
    /// ChangeActiveScene returns, setting IsInitialized; otherwise the running switch makes
    /// ChangeActiveScene refuse later calls. Either way, later entries are only bound.
    /// </summary>
    protected override void OnSingletonInitialize()
    {
        StartScene = GetSceneByName(SceneManager.GetActiveScene().name);
        for(int i = 0; i < allScenes.Count; i++)
        {
            var curScene = SceneManager.GetSceneByName(allScenes[i].Name);
            if(curScene.IsValid())
            {
                var sceneData = allScenes.Find(x => x.Name == curScene.name);
                if(sceneData != null)
                {
                    sceneData.scene = curScene;
                    if(!IsInitialized && !IsSceneLoading)
                    {
                        ChangeActiveScene(sceneData.Id,true,LoadSceneMode.Additive);
                    }
                }
            }
        }
    }
    protected override void OnSingletonDestroy()
    {
    }
    private void OnStartGamePressed()
    {
        ChangeActiveScene(SceneId.Main,true);
    }
    private void OnMainMenuPressed()
    {
        ChangeActiveScene(SceneId.Menu,true);
    }
    /// <summary>
    /// Matched by name; an unknown name is appended to allScenes, bound to its scene when the
    /// SceneManager knows it.
    /// </summary>
    private SceneData GetSceneByName(string sceneName)
    {
        var foundScene = allScenes.Find(x => x.Name == sceneName);

        if(foundScene == null)
        {
            var scene = SceneManager.GetSceneByName(sceneName);
            if(scene.IsValid())
            {
                foundScene = new SceneData(scene);
            }
            else
            {
                foundScene = new SceneData(sceneName);
            }
            allScenes.Add(foundScene);
        }
        return foundScene;
    }
    public void ChangeActiveScene(SceneId sceneId, bool async = true, LoadSceneMode loadSceneMode = LoadSceneMode.Additive,System.Action endCallback = null)
    {
        // Requests that arrive during a load or switch, or that name the current scene, are not
        // queued: endCallback runs at once and nothing changes.
        if(IsSceneLoading || sceneLoadingCor != null || changeActiveSceneCor != null || (CurActiveScene != null && CurActiveScene.Id == sceneId))
        {
            endCallback?.Invoke();
            return;
        }
        // A switch that needs no loading ends, and clears the field, before StartCoroutine returns.
        var changing = StartCoroutine(ChangingActiveScene(sceneId, async, loadSceneMode, endCallback));
        // A handle that is kept blocks further requests until the coroutine clears it.
        changeActiveSceneCor = IsActiveSceneChanging ? changing : null;
    }
    private IEnumerator ChangingActiveScene(SceneId sceneId, bool async, LoadSceneMode loadSceneMode = LoadSceneMode.Additive, System.Action endCallback = null)
    {
        // Find returns the first entry with this Id.
        var newActiveScene = allScenes.Find(x => x.Id == sceneId);
        TargetActiveScene = newActiveScene;
        // True when the target is already the active scene. In the condition below,
        // CurActiveScene.Id is read only after this is true, so a null CurActiveScene is never
        // dereferenced.
        var isSceneAlreadyLoaded =  (CurActiveScene != null && CurActiveScene.Id == sceneId);
        if(!IsInitialized || !isSceneAlreadyLoaded || NeedToUnloadScenes(CurActiveScene.Id, loadSceneMode))
        {
            IsActiveSceneChanging = true;
            activeSceneChanging?.Invoke(sceneId);
            //Pause game while loading
            Time.timeScale = 0;
            //Check if the scene is not loaded - then load it
            if(!allScenes.Find(x => x.Id == sceneId).IsLoaded || NeedToUnloadScenes(sceneId, loadSceneMode))
            {
                // As in LoadScene, the handle is kept only while loading still runs; yielding on
                // the coroutine resumes this switch once loading ends.
                var loading = StartCoroutine(LoadingScene(sceneId,async, loadSceneMode));
                sceneLoadingCor = IsSceneLoading ? loading : null;
                yield return loading;
            }
            // SetActiveScene needs the target loaded, and LoadingScene waits for that before it
            // ends.
            SceneManager.SetActiveScene(newActiveScene.scene);
            CurActiveScene = newActiveScene;
            Time.timeScale = newActiveScene.StopTimeWhileOpen ? 0 : 1;
            IsActiveSceneChanging = false;
            activeSceneChanged?.Invoke(CurActiveScene.Id);
        }
        // Cleared here as well so a switch that ends leaves no handle; on the first switch
        // endCallback runs before initializeEvent.
        changeActiveSceneCor = null;
        endCallback?.Invoke();
        if(!IsInitialized)
        {
            IsInitialized = true;
            initializeEvent?.Invoke();
        }
    }
    /// <summary>
    /// Ends at once with endCallback when the scene is already loaded or another load is running;
    /// the active scene is left as it is.
    /// </summary>
    public void LoadScene(SceneId sceneId, bool async,
                          LoadSceneMode loadSceneMode = LoadSceneMode.Additive, System.Action endCallback = null)
    {
        if(LoadedScenes.Any(x => x.Id == sceneId) || IsSceneLoading || sceneLoadingCor != null)
        {
            endCallback?.Invoke();
            return;
        }
        var loading = StartCoroutine(LoadingScene(sceneId, async, loadSceneMode, endCallback));
        sceneLoadingCor = IsSceneLoading ? loading : null;
    }
    private IEnumerator LoadingScene(SceneId sceneId, bool async,
                                     LoadSceneMode loadSceneMode = LoadSceneMode.Additive, System.Action endCallback = null)
    {
        IsSceneLoading = true;
        changeLoadingStateEvent?.Invoke();
        var sceneToLoad = allScenes.Find(x => x.Id == sceneId);
        // A target that is already loaded but must be the only scene in Single mode: every other
        // loaded scene is unloaded, and the coroutine waits until all of them report not loaded.
        if(sceneToLoad.IsLoaded && NeedToUnloadScenes(sceneId, loadSceneMode))
        {
            var scenesToUnload = allScenes.FindAll(x => x.Id != sceneId);
            foreach(var scene in scenesToUnload)
            {
                if(scene.IsLoaded)
                {
                    UnloadScene(scene.Id, async, null);
                }
            }
            yield return new WaitUntil(() => scenesToUnload.All(x=> !x.IsLoaded));
        }
        // A valid handle that is not loaded means the scene is still loading, so this only waits.
        // The else-if below therefore loads only when the handle is invalid, and a valid, loaded
        // scene skips both branches.
        if(sceneToLoad.scene.IsValid() && !sceneToLoad.scene.isLoaded)
        {
            yield return new WaitUntil(() => sceneToLoad.scene.isLoaded);
        }
        else if(!sceneToLoad.scene.IsValid() || !sceneToLoad.scene.isLoaded)
        {
            sceneLoadStartEvent?.Invoke(sceneToLoad.Id);
            List<SceneData> scenesToUnload = null;
            // Decided before loading, because a Single load removes the other scenes, after which
            // NeedToUnloadScenes would find none loaded.
            if(NeedToUnloadScenes(sceneId, loadSceneMode))
            {
                scenesToUnload = allScenes.FindAll(x => x.Id != sceneId);
            }
            if(async)
            {
                yield return null;
                var loadingOperation = SceneManager.LoadSceneAsync(sceneToLoad.Name, loadSceneMode);
                yield return new WaitUntil(() => loadingOperation.isDone);
            }
            else
            {
                SceneManager.LoadScene(sceneToLoad.Name, loadSceneMode);
                // A synchronous load completes on the next frame.
                yield return new WaitUntil(() => SceneManager.GetSceneByName(sceneToLoad.Name).isLoaded);
            }
            // Rebound because the handle was invalid before the load.
            sceneToLoad.scene = SceneManager.GetSceneByName(sceneToLoad.Name);
            if(scenesToUnload != null)
            {
                // A Single load has already removed the other scenes, so only sceneUnloadedEvent
                // is raised, for every other entry in allScenes.
                if(loadSceneMode == LoadSceneMode.Single)
                {
                    scenesToUnload.ForEach(x => sceneUnloadedEvent?.Invoke(x.Id));
                }
                else
                {
                    foreach(var scene in scenesToUnload)
                    {
                        if(scene.IsLoaded)
                        {
                            UnloadScene(scene.Id, async, null);
                        }
                    }
                }
            }
        }
        // Cleared here too, so a load that ends without yielding leaves no handle behind.
        sceneLoadingCor = null;
        IsSceneLoading = false;
        changeLoadingStateEvent?.Invoke();
        endCallback?.Invoke();
    }
    private bool NeedToUnloadScenes(SceneId sceneToLoad,LoadSceneMode loadSceneMode)
    {
        // Only a Single load unloads anything; in Additive mode this is always false.
        return loadSceneMode == LoadSceneMode.Single && LoadedScenes.Any(x => x.Id != sceneToLoad);
    }
    /// <summary>
    /// Starts a coroutine on every call; unloadingScenesCount lets several unloads overlap.
    /// </summary>
    public void UnloadScene(SceneId sceneId,bool async, System.Action endCallback)
    {
        StartCoroutine(UnloadingScene(sceneId, async, endCallback));
    }
    private IEnumerator UnloadingScene(SceneId sceneId,bool async, System.Action endCallback)
    {
        var sceneToUnload = allScenes.Find(x => x.Id == sceneId);
        // A scene that is not loaded ends at once with endCallback and raises no events.
        if(!sceneToUnload.IsLoaded)
        {
            endCallback?.Invoke();
            yield break;
        }
        unloadingScenesCount++;
        IsSceneUnloading = true;
        changeUnloadingStateEvent?.Invoke();
        if(async)
        {
            var unloadingOperation = SceneManager.UnloadSceneAsync(sceneToUnload.Name);
            yield return new WaitUntil(() => unloadingOperation.isDone);
        }
        else
        {
            SceneManager.UnloadScene(sceneToUnload.scene);
        }
        // Stays set while another unload started at the same time is still running.
        IsSceneUnloading = --unloadingScenesCount > 0;
        changeUnloadingStateEvent?.Invoke();
        sceneUnloadedEvent?.Invoke(sceneId);
        endCallback?.Invoke();
    }
}
