/*
 * Drives the game's scene flow between the title screen, level select, levels and credits, loading
 * each destination scene additively beside the scene holding this object and animating a crossover
 * between them. Public entry points go through TransitionTo, which starts a transition coroutine
 * or, while one is running, stores it as the single queued destination. Each coroutine preloads
 * the target through PreloadScene, animates cameras, canvas alphas and a shared material alpha,
 * unloads the previous scene, records loadedScene and calls TransitionFinished, which clears the
 * busy flag or starts the queued transition. It also picks language, resolution and frame rate at
 * startup and handles platform sign-in and synchronisation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Unity adds Progress and Profiles automatically when this component is added; Config and
/// GooglePlayGameServices are also read from this object in Awake.
/// </summary>
[RequireComponent(typeof(Progress))]
[RequireComponent(typeof(Profiles))]
public class FatController : MonoBehaviour
{
  public LevelDatabase levels;
  public Sounds sounds;
  public Strings strings;
  /// <summary>
  /// Multiplier on unscaled frame time for every transition animation, so transitions ignore
  /// Time.timeScale but can be globally sped up or slowed down.
  /// </summary>
  public float deltaTimeScale;
  /// <summary>
  /// Extra multiplier applied only while another transition is queued, letting the running
  /// animation finish at a different speed before the queued one starts.
  /// </summary>
  public float queuedDeltaTimeScale;
  public Material trackCurveMaterial;
  public Material[] beamMaterials;
  public GameObject placeholderCamera;
  public CanvasGroup crossfader;
  public UnityEvent onEnterLevel;
  public UnityEvent onExitLevel;
  /// <summary>
  /// Shader property ID for "_alpha", cached in Awake; SetMaterialsAlpha relies on Awake having run
  /// first.
  /// </summary>
  int ALPHA;
  /// <summary>
  /// The in-flight additive load started by PreloadScene, paired with preloadedScene; both go back
  /// to null once the load completes or is replaced.
  /// </summary>
  AsyncOperation preload;
  string preloadedScene;
  /// <summary>
  /// Name of the additively loaded content scene, or null while the title screen (part of this
  /// object's own scene) is showing; the transition methods choose their animation from this value.
  /// </summary>
  string loadedScene;
  Config config;
  Profiles profiles;
  Progress progress;
  Music music;
  GooglePlayGameServices googlePlay;
  /// <summary>
  /// True from StartTransition until TransitionFinished finds nothing queued; while true,
  /// TransitionTo queues instead of starting.
  /// </summary>
  bool transitioning;

  enum TransitionDestination
  {
    /// <summary>
    /// None marks an empty queue; StartTransition does nothing for it.
    /// </summary>
    None,
    TitleScreen,
    LevelSelect,
    Level,
    Credits
  }

  TransitionDestination queuedTransitionDestination;
  /// <summary>
  /// Only one queued transition is held: a second request during the same transition overwrites the
  /// first.
  /// </summary>
  int queuedTransitionIndex;
  TitleScreen titleScreen;

  /// <summary>
  /// Per-frame advance for transition timers; e.g. with deltaTimeScale 1 and queuedDeltaTimeScale
  /// 3, a 1-second animation completes in about a third of a second once something is queued.
  /// </summary>
  float transitionDeltaTime
  {
    get
    {
      return deltaTimeScale * (queuedTransitionDestination == TransitionDestination.None ? Time.unscaledDeltaTime : Time.unscaledDeltaTime * queuedDeltaTimeScale);
    }
  }

  public string Scene
  {
    get
    {
      return loadedScene;
    }
  }

  public bool Transitioning
  {
    get
    {
      return transitioning;
    }
  }

  void Awake ()
  {
    // Config and GooglePlayGameServices are fetched without RequireComponent, so they must already
    // be on this object.
    config = GetComponent<Config>();
    profiles = GetComponent<Profiles>();
    progress = GetComponent<Progress>();
    googlePlay = GetComponent<GooglePlayGameServices>();
    music = FindObjectOfType<Music>();
    titleScreen = FindObjectOfType<TitleScreen>();
    // Language is chosen before profiles load, using the config read just above.
    SetLanguage();
    profiles.Load();
    ALPHA = Shader.PropertyToID("_alpha");
    // Play Games is configured with saved games enabled and then activated as the Social platform,
    // so the Social.localUser call in Start goes through it on Android.
    PlayGamesClientConfiguration playGamesConfig = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
    PlayGamesPlatform.InitializeInstance(playGamesConfig);
    PlayGamesPlatform.DebugLogEnabled = true;
    PlayGamesPlatform.Activate();
  }

  void Start ()
  {
    // && binds tighter than ||, so iOS always authenticates while Android authenticates only when
    // config.ShouldLogIn is set.
    if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android && config.ShouldLogIn)
    {
      Social.localUser.Authenticate(OnAuthenticate);
    }
    var scene = SceneManager.GetActiveScene();
    // When this object's scene is the active one, the game began at the title screen and only menu
    // music starts; otherwise another scene was active at launch and is adopted as the loaded
    // content.
    if (scene == gameObject.scene)
    {
      sounds.Loop(sounds.music_menu, music.menu.audio);
    }
    else
    {
      placeholderCamera.SetActive(false);
      titleScreen.gameObject.SetActive(false);
      loadedScene = scene.name;
      // Makes this scene active again so later additive loads and unloads treat it as the
      // persistent base.
      SceneManager.SetActiveScene(gameObject.scene);
      profiles.OpenDefault();
      progress.Load();
    }
    // Runs once per config: on the first fullscreen start with a screen at least 2000 pixels wide
    // the resolution is halved, e.g. 2560x1440 becomes 1280x720, and the flag is saved so it never
    // repeats.
    if (Screen.fullScreen && !config.HasAutoSetResolution)
    {
      if (Screen.width >= 2000)
      {
        var resolution = Screen.currentResolution;
        Screen.SetResolution(resolution.width / 2, resolution.height / 2, true);
      }
      config.HasAutoSetResolution = true;
      config.Save();
    }
    if (!Application.isMobilePlatform)
    {
      // Desktop builds cap the frame rate at the display refresh rate.
      Application.targetFrameRate = Screen.currentResolution.refreshRate;
    }
  }

  void OnDisable ()
  {
    // The materials are shared assets, so alpha is reset to 1 here so an interrupted fade does not
    // leave tracks and beams transparent.
    SetMaterialsAlpha(1);
  }

  /// <summary>
  /// Falls back from the saved language, to the system language, to the strings default, taking the
  /// first the strings table supports.
  /// </summary>
  void SetLanguage ()
  {
    if (strings.IsSupported(config.Language))
    {
      strings.language = config.Language;
    }
    else if (strings.IsSupported(Application.systemLanguage))
    {
      strings.language = Application.systemLanguage;
    }
    else
    {
      strings.language = strings.defaultLanguage;
    }
  }

  /// <summary>
  /// Reloads progress first so the choice uses saved data; a stored last-played index of -1 starts
  /// from the first level.
  /// </summary>
  public void Continue ()
  {
    progress.Load();
    if (!progress.IsPlaying())
    {
      ShowLevelSelect();
    }
    else
    {
      var index = progress.LastPlayed;
      if (index == -1)
      {
        index = levels.First;
      }
      PlayLevel(index);
    }
  }

  /// <summary>
  /// Every public navigation call routes here so transitions never overlap.
  /// </summary>
  void TransitionTo (TransitionDestination transitionDestination, int index = -1)
  {
    if (transitioning)
    {
      QueueTransition(transitionDestination, index);
    }
    else
    {
      StartTransition(transitionDestination, index);
    }
  }

  void QueueTransition (TransitionDestination transitionDestination, int index)
  {
    queuedTransitionDestination = transitionDestination;
    queuedTransitionIndex = index;
  }

  /// <summary>
  /// The coroutine is started before transitioning is set, so a transition coroutine must not reach
  /// TransitionFinished before its first yield.
  /// </summary>
  void StartTransition (TransitionDestination transitionDestination, int index)
  {
    switch (transitionDestination)
    {
      case TransitionDestination.None:
        return;
      case TransitionDestination.TitleScreen:
        ActuallyShowTitleScreen();
        break;
      case TransitionDestination.LevelSelect:
        ActuallyShowLevelSelect();
        break;
      case TransitionDestination.Level:
        ActuallyPlayLevel(index);
        break;
      case TransitionDestination.Credits:
        ActuallyShowCredits();
        break;
    }
    transitioning = true;
  }

  /// <summary>
  /// The queued transition starts while transitioning stays true, and the queue is cleared only
  /// afterwards, so transitionDeltaTime stops using the queued scale once the new transition is
  /// running.
  /// </summary>
  void TransitionFinished ()
  {
    if (queuedTransitionDestination == TransitionDestination.None)
    {
      transitioning = false;
    }
    else
    {
      StartTransition(queuedTransitionDestination, queuedTransitionIndex);
      queuedTransitionDestination = TransitionDestination.None;
    }
  }

  public void ShowTitleScreen ()
  {
    TransitionTo(TransitionDestination.TitleScreen);
  }

  /// <summary>
  /// Default one-second fade; StartTransition always uses this default.
  /// </summary>
  void ActuallyShowTitleScreen (float duration = 1)
  {
    StartCoroutine(FadeInTitleScreen(duration));
  }

  public void PlayLevel (int index)
  {
    TransitionTo(TransitionDestination.Level, index);
  }

  /// <summary>
  /// Progress is marked and saved before the animation begins. Only "Level Select" gets the
  /// zoom-into-icon animation; any other loadedScene value uses the title-screen animation.
  /// </summary>
  void ActuallyPlayLevel (int index)
  {
    var metadata = levels.Metadata[index];
    progress.Playing(index);
    progress.Save();
    if (loadedScene == "Level Select")
    {
      StartCoroutine(LevelSelectToLevelTransition(index));
    }
    else
    {
      StartCoroutine(TitleScreenToLevelTransition(index));
    }
  }

  public void ShowLevelSelect ()
  {
    TransitionTo(TransitionDestination.LevelSelect);
  }

  void ActuallyShowLevelSelect ()
  {
    // A completed level (JustCompleted not -1) triggers a save plus synchronisation; otherwise
    // progress is only saved locally.
    progress.LevelSelect();
    if (progress.JustCompleted != -1)
    {
      progress.SaveAndSynchronize();
    }
    else
    {
      progress.Save();
    }
    // The animation is picked from the scene being left: null means the title screen, "Credits"
    // the credits, and anything else a level.
    if (loadedScene == null)
    {
      StartCoroutine(TitleScreenToLevelSelectTransition());
    }
    else if (loadedScene == "Credits")
    {
      StartCoroutine(CreditsToLevelSelectTransition());
    }
    else
    {
      StartCoroutine(LevelToLevelSelectTransition());
    }
  }

  public void ShowCredits ()
  {
    TransitionTo(TransitionDestination.Credits);
  }

  void ActuallyShowCredits ()
  {
    progress.LevelSelect();
    progress.Save();
    // From the title screen there is no crossover animation: SetScene just loads Credits and
    // finishes the transition once loaded.
    if (loadedScene == null)
    {
      SetScene("Credits");
    }
    else if (loadedScene == "Level Select")
    {
      StartCoroutine(LevelSelectToCreditsTransition());
    }
    else
    {
      StartCoroutine(LevelToCreditsTransition());
    }
  }

  /// <summary>
  /// Loads a scene additively into this persistent scene. A different scene still preloading is
  /// unloaded first; a matching one is reused. With activation held back, the operation stays
  /// incomplete and the loop keeps waiting; passing allowSceneActivation true releases it. Every
  /// caller here passes true.
  /// </summary>
  IEnumerator PreloadScene (string scene, bool allowSceneActivation = false)
  {
    if (preload != null && preloadedScene != scene)
    {
      Debug.Log(string.Format("Unloading scene that was preloading: {0}", preloadedScene));
      yield return SceneManager.UnloadSceneAsync(preloadedScene);
      preload = null;
      preloadedScene = null;
    }
    if (preload == null)
    {
      preload = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
      if (!allowSceneActivation)
      {
        preload.allowSceneActivation = false;
      }
      preloadedScene = scene;
    }
    if (allowSceneActivation)
    {
      preload.allowSceneActivation = allowSceneActivation;
    }
    while (Application.isPlaying)
    {
      // Another PreloadScene call has replaced or finished this load, so this copy stops without
      // touching the shared fields.
      if (preloadedScene != scene || preload == null)
      {
        yield break;
      }
      if (!preload.isDone)
      {
        yield return null;
      }
      else
      {
        break;
      }
    }
    // Clears the shared fields only after the load completes, so the next call starts a fresh
    // operation.
    preload = null;
    preloadedScene = null;
  }

  /// <summary>
  /// Starts the load-and-swap coroutine and returns it; returns null without doing anything for a
  /// null scene name.
  /// </summary>
  IEnumerator SetScene (string scene)
  {
    if (scene != null)
    {
      var coroutine = SetSceneTransition(scene);
      StartCoroutine(coroutine);
      return coroutine;
    }
    return null;
  }

  IEnumerator SetSceneTransition (string scene)
  {
    // The new scene is fully loaded before the old one is unloaded, so there is never a frame with
    // neither scene present.
    yield return StartCoroutine(PreloadScene(scene, true));
    if (loadedScene != null)
    {
      yield return SceneManager.UnloadSceneAsync(loadedScene);
    }
    loadedScene = scene;
    TransitionFinished();
  }

  /// <summary>
  /// Zooms from the clicked level icon into the level: the level camera starts zoomed so the island
  /// matches the icon, while the level select container scales up by the same ratio so both appear
  /// to move together.
  /// </summary>
  IEnumerator LevelSelectToLevelTransition (int index)
  {
    var scene = levels.Metadata[index].filename;
    var levelSelectCamera = Camera.main;
    var levelSelect = FindObjectOfType<LevelSelect>();
    var levelIcon = levelSelect.GetIcon(index);
    var levelIconTransform = levelIcon.GetComponent<RectTransform>();
    levelSelect.SetInteractable(false);
    // Waits out any pack-unlock animation before loading.
    while (levelSelect.showingPackUnlockAnimation)
    {
      yield return null;
    }
    yield return StartCoroutine(PreloadScene(scene, true));
    // The level select camera is disabled once the level scene, with its own camera, has loaded.
    levelSelectCamera.gameObject.SetActive(false);
    var game = FindObjectOfType<Game>();
    var gameUI = FindObjectOfType<LevelUI>();
    var autoSize = FindObjectOfType<AutoSizeCamera>();
    var camera = autoSize.GetComponent<Camera>();
    var island = GameObject.Find("island");
    var islandRenderer = island.GetComponent<Renderer>();
    var islandBounds = islandRenderer.bounds;
    var level = FindObjectOfType<Level>();
    var trackCurves = level.container.GetComponentsInChildren<TrackCurve>();
    var locomotives = level.container.GetComponentsInChildren<Locomotive>();
    var carriages = level.container.GetComponentsInChildren<Carriage>();
    var screenCenter = new Vector2(Screen.width, Screen.height) / 2;
    var levelIconWidth = levelIconTransform.rect.width * levelSelect.container.localScale.x;
    var islandScreenWidth = camera.WorldToScreenPoint(camera.transform.TransformPoint(new Vector3(islandBounds.max.x, 0, 0))).x;
    // Zoom at which the island's screen extent matches half the icon width; e.g. icon width 100,
    // island screen x 500 and Scale 1 give 0.1, so the container grows tenfold (finalZoom /
    // initialZoom) over the transition.
    var initialZoom = levelIconWidth * 0.5f / islandScreenWidth / autoSize.Scale;
    var finalZoom = 1f;
    // Starts the level camera centred on a point 30 units (in container scale) below the icon,
    // relative to screen centre.
    var initialCenter = autoSize.Offset + (Vector2)levelIconTransform.position + new Vector2(0, -30) * levelSelect.container.localScale.x - screenCenter;
    var finalCenter = Vector2.zero;
    var initialContainerScale = levelSelect.container.localScale;
    var finalContainerScale = initialContainerScale * finalZoom / initialZoom;
    var initialContainerPosition = levelSelect.container.anchoredPosition;
    // Moves the container in step with the zoom so the icon stays under the camera centre as both
    // scale.
    var finalContainerPosition = (initialContainerPosition - initialCenter + autoSize.Offset) * finalContainerScale.x / initialContainerScale.x;
    // With reduced motion nothing zooms and a full-screen crossfader hides the change; otherwise
    // tracks and trains stay hidden until a quarter of the way through.
    if (config.ReduceMotion)
    {
      foreach (var locomotive in locomotives)
      {
        sounds.Loop(sounds.train_going, locomotive.audio, false);
      }
    }
    else
    {
      foreach (var trackCurve in trackCurves)
      {
        trackCurve.gameObject.SetActive(false);
      }
      foreach (var locomotive in locomotives)
      {
        locomotive.gameObject.SetActive(false);
      }
      foreach (var carriage in carriages)
      {
        carriage.gameObject.SetActive(false);
      }
    }
    autoSize.interactable = false;
    // Duration argument is longer than this one-second transition.
    game.StartIntro(6.25f);
    var duration = 1f;
    var elapsed = 0f;
    var shownCurves = false;
    while (elapsed < duration)
    {
      elapsed += transitionDeltaTime;
      var t = Easing.Cubic.InOut(elapsed / duration);
      // Level select fades out over the first quarter (t 0 to 0.25) and the level buttons fade in
      // over the last quarter (t 0.75 to 1).
      levelSelect.group.alpha = Mathf.Clamp01(1f - t * 4);
      levelSelect.ui.buttons.alpha = Mathf.Clamp01(1f - t * 4);
      gameUI.buttons.alpha = Mathf.Clamp01(t * 4 - 3f);
      if (config.ReduceMotion)
      {
        crossfader.alpha = 1f - Mathf.Clamp01(t * 4 - 3f);
      }
      else
      {
        autoSize.zoom = Mathf.Lerp(initialZoom, finalZoom, t);
        autoSize.center = Vector2.Lerp(initialCenter, finalCenter, t);
        levelSelect.container.localScale = Vector3.Lerp(initialContainerScale, finalContainerScale, t);
        levelSelect.container.anchoredPosition = Vector2.Lerp(initialContainerPosition, finalContainerPosition, t);
        // The flag makes the reveal and train sounds happen once, on the first frame past t 0.25.
        if (!shownCurves && t > 0.25f)
        {
          shownCurves = true;
          foreach (var trackCurve in trackCurves)
          {
            trackCurve.gameObject.SetActive(true);
          }
          foreach (var locomotive in locomotives)
          {
            locomotive.gameObject.SetActive(true);
            sounds.Loop(sounds.train_going, locomotive.audio, false);
          }
          foreach (var carriage in carriages)
          {
            carriage.gameObject.SetActive(true);
          }
        }
        if (t > 0.25f)
        {
          // Track and beam alpha rises from 0 at t 0.25 to 1 at t 0.5; e.g. t 0.375 gives 0.5.
          SetMaterialsAlpha(Mathf.Clamp01((t - 0.25f) / 0.25f));
        }
      }
      yield return null;
    }
    // Final values are set explicitly because the last frame's t depends on how far elapsed
    // overshot duration.
    crossfader.alpha = 0;
    SetMaterialsAlpha(1f);
    gameUI.buttons.alpha = 1f;
    autoSize.interactable = true;
    autoSize.zoom = finalZoom;
    autoSize.center = finalCenter;
    // Unloads the level select scene only after the animation, since its container was animating
    // until now.
    yield return SceneManager.UnloadSceneAsync(loadedScene);
    loadedScene = scene;
    onEnterLevel.Invoke();
    TransitionFinished();
  }

  /// <summary>
  /// Reverse of the level-select-to-level zoom: the level camera zooms out until the island matches
  /// the last played icon, while the level select container shrinks into place around it.
  /// </summary>
  IEnumerator LevelToLevelSelectTransition ()
  {
    var scene = "Level Select";
    var game = FindObjectOfType<Game>();
    var gameUI = FindObjectOfType<LevelUI>();
    var autoSize = FindObjectOfType<AutoSizeCamera>();
    var camera = autoSize.GetComponent<Camera>();
    var island = GameObject.Find("island");
    var islandRenderer = island.GetComponent<Renderer>();
    var islandBounds = islandRenderer.bounds;
    var level = FindObjectOfType<Level>();
    var trackCurves = level.container.GetComponentsInChildren<TrackCurve>();
    var locomotives = level.container.GetComponentsInChildren<Locomotive>();
    var carriages = level.container.GetComponentsInChildren<Carriage>();
    var simulator = FindObjectOfType<Simulator>();
    // Input is disabled before the preload yields so the level cannot change during the
    // transition.
    game.SetInteractable(false);
    yield return StartCoroutine(PreloadScene(scene, true));
    var levelSelectCamera = GameObject.Find("Level Select Camera");
    var levelSelect = FindObjectOfType<LevelSelect>();
    var lastPlayed = progress.LastPlayed;
    if (lastPlayed < 0)
    {
      lastPlayed = levels.First;
    }
    var levelIcon = levelSelect.GetIcon(lastPlayed);
    var levelIconTransform = levelIcon.GetComponent<RectTransform>();
    levelSelect.SetInteractable(false);
    levelSelectCamera.SetActive(false);
    levelSelect.group.alpha = 0;
    levelSelect.ui.buttons.alpha = 0;
    // Waits one frame after activating the scene before reading the icon's rect and position.
    yield return null;
    var screenCenter = new Vector2(Screen.width, Screen.height) / 2;
    var levelIconWidth = levelIconTransform.rect.width * levelSelect.container.localScale.x;
    var islandScreenWidth = camera.WorldToScreenPoint(camera.transform.TransformPoint(new Vector3(islandBounds.max.x, 0, 0))).x;
    var finalZoom = levelIconWidth * 0.5f / islandScreenWidth / autoSize.Scale;
    var initialZoom = 1f;
    var finalCenter = (Vector2)levelIconTransform.position + new Vector2(0, -30) * levelSelect.container.localScale.x - screenCenter;
    // The starting centre is captured from the current offset before that offset is zeroed, and
    // the container position below is computed with the offset after zeroing.
    var initialCenter = -autoSize.Offset;
    if (!config.ReduceMotion)
    {
      autoSize.Offset = Vector2.zero;
    }
    var finalContainerScale = levelSelect.container.localScale;
    // Container starts enlarged by finalZoom's inverse ratio, e.g. finalZoom 0.1 means ten times
    // its resting scale.
    var initialContainerScale = finalContainerScale * initialZoom / finalZoom;
    var finalContainerPosition = levelSelect.container.anchoredPosition;
    var initialContainerPosition = (finalContainerPosition - finalCenter + autoSize.Offset) * initialContainerScale.x / finalContainerScale.x;
    var duration = 1f;
    var elapsed = 0f;
    var hiddenCurves = false;
    var hiddenTrains = false;
    while (elapsed < duration)
    {
      elapsed += transitionDeltaTime;
      var t = Easing.Cubic.InOut(elapsed / duration);
      levelSelect.group.alpha = Mathf.Clamp01(t * 4 - 3f);
      levelSelect.ui.buttons.alpha = Mathf.Clamp01(t * 4f - 3f);
      gameUI.buttons.alpha = Mathf.Clamp01(1f - t * 4);
      // The level UI is switched off as soon as its buttons have fully faded, during the first
      // quarter.
      if (gameUI.gameObject.activeSelf && gameUI.buttons.alpha == 0)
      {
        gameUI.gameObject.SetActive(false);
      }
      if (config.ReduceMotion)
      {
        crossfader.alpha = Mathf.Clamp01(t * 4f);
      }
      else
      {
        autoSize.zoom = Mathf.Lerp(initialZoom, finalZoom, t);
        autoSize.center = Vector2.Lerp(initialCenter, finalCenter, t);
        levelSelect.container.localScale = Vector3.Lerp(initialContainerScale, finalContainerScale, t);
        levelSelect.container.anchoredPosition = Vector2.Lerp(initialContainerPosition, finalContainerPosition, t);
        // Once past t 0.25, trains and carriages the simulator marks are hidden, once.
        if (!hiddenTrains && t > 0.25f)
        {
          hiddenTrains = true;
          foreach (var locomotive in locomotives)
          {
            if (simulator.ShouldHide(locomotive))
            {
              locomotive.gameObject.SetActive(false);
            }
          }
          foreach (var carriage in carriages)
          {
            if (simulator.ShouldHide(carriage))
            {
              carriage.gameObject.SetActive(false);
            }
          }
        }
        if (!hiddenCurves)
        {
          // Material alpha stays 1 until t 0.125 and reaches 0 at t 0.375; the curves are
          // deactivated and level select made interactable once t passes 0.5.
          SetMaterialsAlpha(Mathf.Clamp01(1.5f - t * 4));
          if (t > 0.5f)
          {
            hiddenCurves = true;
            foreach (var trackCurve in trackCurves)
            {
              trackCurve.gameObject.SetActive(false);
            }
            levelSelect.group.interactable = true;
          }
        }
      }
      yield return null;
    }
    crossfader.alpha = 0;
    levelSelect.group.alpha = 1f;
    levelSelect.ui.buttons.alpha = 1f;
    SetMaterialsAlpha(1f);
    levelSelect.container.localScale = finalContainerScale;
    levelSelect.container.anchoredPosition = finalContainerPosition;
    // Switches from the level camera to the level select camera before the level scene is
    // unloaded.
    camera.gameObject.SetActive(false);
    levelSelectCamera.SetActive(true);
    levelSelect.SetInteractable(true);
    yield return SceneManager.UnloadSceneAsync(loadedScene);
    loadedScene = scene;
    onExitLevel.Invoke();
    TransitionFinished();
  }

  /// <summary>
  /// The title screen lives in this object's scene, so showing it means unloading any content scene
  /// and setting loadedScene to null.
  /// </summary>
  IEnumerator FadeInTitleScreen (float duration)
  {
    if (loadedScene != null)
    {
      yield return SceneManager.UnloadSceneAsync(loadedScene);
    }
    loadedScene = null;
    placeholderCamera.SetActive(true);
    titleScreen.gameObject.SetActive(true);
    titleScreen.group.alpha = 0;
    var elapsed = 0f;
    while (elapsed < duration)
    {
      elapsed += transitionDeltaTime;
      var t = elapsed / duration;
      // Alpha follows an eased curve of the linear time fraction, then is pinned to 1 after the
      // loop.
      titleScreen.group.alpha = Easing.Cubic.Out(t);
      yield return null;
    }
    titleScreen.group.alpha = 1;
    TransitionFinished();
  }

  /// <summary>
  /// Nothing is unloaded here because the title screen belongs to this object's scene; it is just
  /// deactivated at the end.
  /// </summary>
  IEnumerator TitleScreenToLevelSelectTransition ()
  {
    var scene = "Level Select";
    yield return StartCoroutine(PreloadScene(scene, true));
    placeholderCamera.SetActive(false);
    var levelSelect = FindObjectOfType<LevelSelect>();
    levelSelect.ui.buttons.alpha = 0;
    levelSelect.group.alpha = 0;
    levelSelect.scrollRect.enabled = false;
    var duration = 2f;
    var elapsed = 0f;
    if (config.ReduceMotion)
    {
      while (elapsed < duration)
      {
        elapsed += transitionDeltaTime;
        var t = Easing.Cubic.InOut(elapsed / duration);
        // Reduced motion only crossfades: title fades out in the first quarter and level select
        // fades in over the last quarter of t.
        titleScreen.group.alpha = Mathf.Clamp01(1f - t * 4f);
        levelSelect.group.alpha = Mathf.Clamp01(t * 4 - 3f);
        levelSelect.ui.buttons.alpha = Mathf.Clamp01(t * 4 - 3f);
        yield return null;
      }
    }
    else
    {
      while (elapsed < duration)
      {
        elapsed += transitionDeltaTime;
        var t = Easing.Cubic.InOut(elapsed / duration);
        // Slides the title content upward by t times half of (container height plus content top);
        // offsetMin is set to the same y so the content moves without stretching.
        titleScreen.content.offsetMax = new Vector3(titleScreen.content.offsetMax.x, (titleScreen.container.sizeDelta.y + titleScreen.content.rect.yMax) * 0.5f * t);
        titleScreen.content.offsetMin = new Vector3(titleScreen.content.offsetMin.x, titleScreen.content.offsetMax.y);
        titleScreen.group.alpha = 1 - t;
        if (t > 0.5f)
        {
          levelSelect.group.alpha = (t - 0.5f) / 0.5f;
          // In the second half the viewport slides from 0.0625 of screen height below its rest
          // position (at t 0.5) up to 0; e.g. 1080 pixels gives -67.5 at t 0.5.
          levelSelect.scrollRect.viewport.offsetMax = new Vector3(levelSelect.scrollRect.viewport.offsetMax.x, -Screen.height * 0.125f * (1f - t));
          levelSelect.scrollRect.viewport.offsetMin = new Vector3(levelSelect.scrollRect.viewport.offsetMin.x, levelSelect.scrollRect.viewport.offsetMax.y);
        }
        if (t > 0.75f)
        {
          levelSelect.ui.buttons.alpha = (t - 0.75f) / 0.25f;
        }
        yield return null;
      }
    }
    levelSelect.ui.buttons.alpha = 1;
    levelSelect.group.alpha = 1;
    levelSelect.scrollRect.enabled = true;
    levelSelect.scrollRect.viewport.offsetMax = Vector3.zero;
    levelSelect.scrollRect.viewport.offsetMin = Vector3.zero;
    titleScreen.gameObject.SetActive(false);
    loadedScene = scene;
    TransitionFinished();
  }

  /// <summary>
  /// The level camera starts tilted flat, zoomed to 1.25 and pushed down two screen heights, then
  /// swings into its edit rotation, zoom 1 and centre zero while the title slides away.
  /// </summary>
  IEnumerator TitleScreenToLevelTransition (int index)
  {
    var scene = levels.Metadata[index].filename;
    yield return StartCoroutine(PreloadScene(scene, true));
    placeholderCamera.SetActive(false);
    var game = FindObjectOfType<Game>();
    var gameUI = FindObjectOfType<LevelUI>();
    var autoSize = FindObjectOfType<AutoSizeCamera>();
    gameUI.buttons.alpha = 0;
    autoSize.interactable = false;
    if (!config.ReduceMotion)
    {
      // The camera is placed at its t 0 pose and materials hidden before the first frame renders,
      // avoiding a flash of the final view.
      UpdateIntroCamera(autoSize, game.EditCameraRotation, 0f);
      SetMaterialsAlpha(0f);
    }
    game.StartIntro(5f);
    foreach (var locomotive in FindObjectsOfType<Locomotive>())
    {
      sounds.Loop(sounds.train_going, locomotive.audio, false);
    }
    var duration = 2f;
    var elapsed = 0f;
    while (elapsed < duration)
    {
      elapsed += transitionDeltaTime;
      var t = Easing.Cubic.InOut(elapsed / duration);
      if (config.ReduceMotion)
      {
        titleScreen.group.alpha = Mathf.Clamp01(1f - t * 4);
        crossfader.alpha = 1f - Mathf.Clamp01(t * 4 - 3f);
      }
      else
      {
        titleScreen.content.offsetMax = new Vector3(titleScreen.content.offsetMax.x, (titleScreen.container.sizeDelta.y + titleScreen.content.rect.yMax) * 0.5f * t);
        titleScreen.content.offsetMin = new Vector3(titleScreen.content.offsetMin.x, titleScreen.content.offsetMax.y);
        titleScreen.group.alpha = 1 - t;
        UpdateIntroCamera(autoSize, game.EditCameraRotation, t);
        // Track and beam alpha reaches 1 a quarter of the way through.
        SetMaterialsAlpha(Mathf.Clamp01(t / 0.25f));
      }
      if (t > 0.75f)
      {
        gameUI.buttons.alpha = (t - 0.75f) / 0.25f;
      }
      yield return null;
    }
    crossfader.alpha = 0;
    UpdateIntroCamera(autoSize, game.EditCameraRotation, 1f);
    autoSize.interactable = true;
    SetMaterialsAlpha(1f);
    gameUI.buttons.alpha = 1;
    titleScreen.gameObject.SetActive(false);
    loadedScene = scene;
    onEnterLevel.Invoke();
    TransitionFinished();
  }

  /// <summary>
  /// Credits camera target starts 10 units above its resting offset and settles, while the options
  /// menu slides up by half the screen height.
  /// </summary>
  IEnumerator LevelSelectToCreditsTransition ()
  {
    var scene = "Credits";
    var levelSelectCamera = GameObject.Find("Level Select Camera");
    var levelSelectButtons = FindObjectOfType<LevelSelectButtons>();
    var optionsMenu = FindObjectOfType<OptionsMenu>();
    var optionsMenuRectTransform = optionsMenu.GetComponent<RectTransform>();
    // Menus are made non-interactive before the credits scene loads so no further clicks happen
    // mid-transition.
    levelSelectButtons.menu.interactable = false;
    levelSelectButtons.menuButtons.interactable = false;
    yield return StartCoroutine(PreloadScene(scene, true));
    levelSelectCamera.SetActive(false);
    sounds.PlayAfter(sounds.music_credits, music.credits.audio, sounds.creditsMusicDelay);
    music.credits.Volume = 1;
    // Credits music is scheduled after a delay while the menu music fades out.
    music.FadeOut(music.menu, sounds.levelSelectToCreditsFadeDuration);
    var credits = FindObjectOfType<Credits>();
    var moveTrainAlongSpline = FindObjectOfType<MoveTrainAlongSpline>();
    credits.buttons.interactable = false;
    credits.buttons.alpha = 0;
    credits.text.alpha = 0;
    var finalCameraTargetOffset = moveTrainAlongSpline.cameraTargetOffset;
    var initialCameraTargetOffset = finalCameraTargetOffset + new Vector3(0, 10, 0);
    var initialContainerPosition = optionsMenuRectTransform.anchoredPosition;
    var finalContainerPosition = initialContainerPosition + new Vector2(0, Screen.height * 0.5f);
    var duration = 2f;
    var elapsed = 0f;
    while (elapsed < duration)
    {
      elapsed += transitionDeltaTime;
      var t = Easing.Cubic.InOut(elapsed / duration);
      levelSelectButtons.menu.alpha = Mathf.Clamp01(1f - t * 4);
      levelSelectButtons.menuButtons.alpha = Mathf.Clamp01(1f - t * 4);
      credits.buttons.alpha = Mathf.Clamp01(t * 4 - 3f);
      credits.text.alpha = Mathf.Clamp01(t * 4 - 3f);
      if (config.ReduceMotion)
      {
        crossfader.alpha = 1f - Mathf.Clamp01(t * 4 - 3f);
      }
      else
      {
        moveTrainAlongSpline.cameraTargetOffset = Vector3.Lerp(initialCameraTargetOffset, finalCameraTargetOffset, t);
        moveTrainAlongSpline.UpdateCamera();
        optionsMenuRectTransform.anchoredPosition = Vector2.Lerp(initialContainerPosition, finalContainerPosition, t);
      }
      yield return null;
    }
    crossfader.alpha = 0;
    credits.buttons.interactable = true;
    credits.buttons.alpha = 1f;
    credits.text.alpha = 1f;
    moveTrainAlongSpline.cameraTargetOffset = finalCameraTargetOffset;
    yield return SceneManager.UnloadSceneAsync(loadedScene);
    loadedScene = scene;
    TransitionFinished();
  }

  /// <summary>
  /// Hands the level's first train over to the credits: the credits set is placed at the level's
  /// outer exit door, and its camera blends from the level camera to the credits view.
  /// </summary>
  IEnumerator LevelToCreditsTransition ()
  {
    var scene = "Credits";
    var game = FindObjectOfType<Game>();
    var gameUI = FindObjectOfType<LevelUI>();
    var autoSize = FindObjectOfType<AutoSizeCamera>();
    var levelCamera = autoSize.GetComponent<Camera>();
    var levelCameraAudioListener = autoSize.GetComponent<AudioListener>();
    var level = game.GetComponent<Level>();
    var simulator = game.GetComponent<Simulator>();
    var train = simulator.Trains[0];
    // The outer exit is found before the level is changed; the positioning below dereferences it,
    // so the level must have one within ten steps ahead of that locomotive.
    var outerExit = FindOuterExit(level, train.locomotive);
    game.SetInteractable(false);
    yield return StartCoroutine(PreloadScene(scene, true));
    // The level camera and listener are disabled rather than deactivated because the blend camera
    // still reads the level camera.
    levelCamera.enabled = false;
    levelCameraAudioListener.enabled = false;
    sounds.PlayAfter(sounds.music_credits, music.credits.audio, sounds.creditsMusicDelay);
    music.credits.Volume = 1;
    var credits = FindObjectOfType<Credits>();
    var creditsCamera = GameObject.Find("Credits Camera");
    var creditsCameraBlend = creditsCamera.GetComponent<BlendCamera>();
    var creditsCameraOffset = GameObject.Find("Credits Camera Offset");
    var moveTrainAlongSpline = FindObjectOfType<MoveTrainAlongSpline>();
    var creditsCurve = GameObject.Find("Credits Curve");
    // Places the credits one unit behind the door in the door's local space, raised 0.3, and
    // turned 90 degrees about the vertical axis relative to the door.
    credits.transform.position = outerExit.transform.TransformPoint(Vector3.back) + new Vector3(0, 0.3f, 0);
    credits.transform.rotation = outerExit.transform.rotation * Quaternion.Euler(0, -90, 0);
    creditsCameraBlend.from = levelCamera;
    // Reparenting under credits objects moves the train into the credits scene, so it survives
    // when the level scene is unloaded; the credits' own train objects are hidden and replaced in
    // both references.
    train.locomotive.transform.parent = moveTrainAlongSpline.locomotive.transform.parent;
    moveTrainAlongSpline.locomotive.gameObject.SetActive(false);
    moveTrainAlongSpline.locomotive = train.locomotive;
    credits.locomotive = train.locomotive;
    // Indexing assumes the credits hold at least as many carriage slots as this train has
    // carriages.
    for (var i = 0; i < train.carriages.Count; i++)
    {
      train.carriages[i].transform.parent = moveTrainAlongSpline.carriages[i].transform.parent;
      moveTrainAlongSpline.carriages[i].gameObject.SetActive(false);
      moveTrainAlongSpline.carriages[i] = train.carriages[i];
      credits.carriages[i] = train.carriages[i];
    }
    // A static flag consumed once: it is cleared before the warp setup runs.
    if (Credits.warp)
    {
      Credits.warp = false;
      credits.SetupWarp();
    }
    outerExit.Open(1f);
    // Curve pieces are hidden, then ShowChildren reveals them over the following frames.
    for (var childIndex = 0; childIndex < creditsCurve.transform.childCount; childIndex++)
    {
      creditsCurve.transform.GetChild(childIndex).gameObject.SetActive(false);
    }
    var showChildren = StartCoroutine(ShowChildren(creditsCurve.transform));
    credits.buttons.alpha = 0;
    credits.buttons.interactable = false;
    if (config.ReduceMotion)
    {
      // With reduced motion the camera stays on the level view until the screen is covered, then
      // jumps straight to the credits view.
      creditsCameraBlend.sizeBlend = creditsCameraBlend.positionBlend = creditsCameraBlend.rotationBlend = 0;
      yield return new WaitForSeconds(1f);
      var duration = 2f;
      var elapsed = 0f;
      var unloadedLevel = false;
      while (elapsed < duration)
      {
        elapsed += transitionDeltaTime;
        var t = Easing.Cubic.InOut(elapsed / duration);
        credits.buttons.alpha = Mathf.Clamp01(t * 4 - 3f);
        if (t < 0.5f)
        {
          gameUI.buttons.alpha = Mathf.Clamp01(1f - t * 4);
          // Crossfader covers the screen by t 0.25, e.g. half covered at t 0.125.
          crossfader.alpha = 1f - Mathf.Clamp01(1f - t * 4);
        }
        else
        {
          if (!unloadedLevel)
          {
            unloadedLevel = true;
            credits.buttons.interactable = true;
            // The loop pauses here until the level scene unloads; afterwards the reveal coroutine
            // is stopped and every curve piece is shown at once.
            yield return SceneManager.UnloadSceneAsync(loadedScene);
            StopCoroutine(showChildren);
            for (var childIndex = 0; childIndex < creditsCurve.transform.childCount; childIndex++)
            {
              creditsCurve.transform.GetChild(childIndex).gameObject.SetActive(true);
            }
            creditsCameraBlend.sizeBlend = creditsCameraBlend.positionBlend = creditsCameraBlend.rotationBlend = 1;
            creditsCameraOffset.transform.localPosition = new Vector3(0, 0, -10);
          }
          // Crossfader fades out over the last quarter, revealing the credits already in their
          // final view.
          crossfader.alpha = 1f - Mathf.Clamp01(t * 4 - 3f);
        }
        yield return null;
      }
      crossfader.alpha = 0;
      credits.buttons.alpha = 1f;
    }
    else
    {
      var duration = 5f;
      var elapsed = 0f;
      while (elapsed < duration)
      {
        elapsed += transitionDeltaTime;
        var t = elapsed / duration;
        // Size and position blends finish halfway through the five seconds (the eased input goes
        // past 1 and is clamped), while rotation blends over the whole time; the level buttons
        // fade within the first fifth.
        creditsCameraBlend.sizeBlend = creditsCameraBlend.positionBlend = Mathf.Clamp01(Easing.Cubic.InOut(t / 0.5f));
        creditsCameraBlend.rotationBlend = Mathf.Clamp01(Easing.Quadratic.InOut(t));
        gameUI.buttons.alpha = Mathf.Clamp01(1f - t * 5f);
        yield return null;
      }
      creditsCameraBlend.sizeBlend = creditsCameraBlend.positionBlend = creditsCameraBlend.rotationBlend = 1;
      creditsCameraOffset.transform.localPosition = new Vector3(0, 0, -10);
      // WaitForSeconds uses scaled game time, unlike the transition loops, which use
      // transitionDeltaTime.
      yield return new WaitForSeconds(9.75f);
      duration = 1f;
      elapsed = 0f;
      credits.buttons.interactable = true;
      while (elapsed < duration)
      {
        elapsed += transitionDeltaTime;
        var t = elapsed / duration;
        credits.buttons.alpha = t;
        yield return null;
      }
      credits.buttons.alpha = 1f;
      // The level scene is unloaded only at the end of this path, after the credits buttons have
      // appeared.
      yield return SceneManager.UnloadSceneAsync(loadedScene);
    }
    loadedScene = scene;
    TransitionFinished();
  }

  IEnumerator CreditsToLevelSelectTransition ()
  {
    var scene = "Level Select";
    var credits = FindObjectOfType<Credits>();
    var creditsCamera = GameObject.Find("Credits Camera");
    var moveTrainAlongSpline = FindObjectOfType<MoveTrainAlongSpline>();
    // The credits scene stays loaded until the animation ends; the level select scene is loaded
    // alongside it.
    yield return StartCoroutine(PreloadScene(scene, true));
    var levelSelectCamera = GameObject.Find("Level Select Camera");
    var levelSelect = FindObjectOfType<LevelSelect>();
    levelSelectCamera.SetActive(false);
    levelSelect.scrollRect.enabled = false;
    levelSelect.group.alpha = 0;
    levelSelect.ui.buttons.alpha = 0;
    levelSelect.ui.buttons.interactable = false;
    // Waits one frame after hiding the level select before starting the music and animation.
    yield return null;
    sounds.Loop(sounds.music_menu, music.menu.audio);
    music.FadeIn(music.menu, sounds.creditsToLevelSelectFadeDuration);
    music.FadeOut(music.credits, sounds.creditsToLevelSelectFadeDuration);
    var initialCameraTargetOffset = moveTrainAlongSpline.cameraTargetOffset;
    // Credits camera target rises 10 units while the level select drops in from half a screen
    // height above.
    var finalCameraTargetOffset = initialCameraTargetOffset + new Vector3(0, 10, 0);
    var finalContainerPosition = levelSelect.container.anchoredPosition;
    var initialContainerPosition = finalContainerPosition + new Vector2(0, Screen.height * 0.5f);
    var duration = 2f;
    var elapsed = 0f;
    while (elapsed < duration)
    {
      elapsed += transitionDeltaTime;
      var t = Easing.Cubic.InOut(elapsed / duration);
      levelSelect.group.alpha = Mathf.Clamp01(t * 4 - 3f);
      levelSelect.ui.buttons.alpha = Mathf.Clamp01(t * 4 - 3f);
      credits.buttons.alpha = Mathf.Clamp01(1f - t * 4);
      credits.text.alpha = Mathf.Clamp01(1f - t * 4);
      if (config.ReduceMotion)
      {
        crossfader.alpha = Mathf.Clamp01(t * 4f);
      }
      else
      {
        moveTrainAlongSpline.cameraTargetOffset = Vector3.Lerp(initialCameraTargetOffset, finalCameraTargetOffset, t);
        levelSelect.container.anchoredPosition = Vector2.Lerp(initialContainerPosition, finalContainerPosition, t);
      }
      yield return null;
    }
    crossfader.alpha = 0;
    levelSelect.group.alpha = 1;
    levelSelect.ui.buttons.alpha = 1;
    levelSelect.ui.buttons.interactable = true;
    levelSelect.container.anchoredPosition = finalContainerPosition;
    creditsCamera.SetActive(false);
    levelSelectCamera.SetActive(true);
    levelSelect.scrollRect.enabled = true;
    yield return SceneManager.UnloadSceneAsync(loadedScene);
    loadedScene = scene;
    TransitionFinished();
  }

  /// <summary>
  /// Steps from the locomotive's position along its direction up to ten times and returns the first
  /// outer exit door; returns null if none is found.
  /// </summary>
  Door FindOuterExit (Level level, Locomotive locomotive)
  {
    var position = locomotive.position;
    var direction = locomotive.direction;
    var distance = 10;
    for (var i = 0; i < distance; i++)
    {
      position += direction;
      var piece = level.GetPieceAt<Door>(position);
      if (piece && piece.Type == DoorType.OuterExit)
      {
        return piece;
      }
    }
    return null;
  }

  /// <summary>
  /// Activates children in order, yielding one frame per child while real time lags the 1/40-second
  /// budget. At 60 fps every child yields, one per frame; at 20 fps (0.05 s frames) elapsed
  /// overtakes spent, so two children appear per frame, about 40 per second.
  /// </summary>
  IEnumerator ShowChildren (Transform parent)
  {
    var interval = 1f / 40f;
    var elapsed = 0f;
    var spent = 0f;
    for (var childIndex = 0; childIndex < parent.childCount; childIndex++)
    {
      parent.GetChild(childIndex).gameObject.SetActive(true);
      spent += interval;
      if (elapsed <= spent)
      {
        elapsed += Time.deltaTime;
        yield return null;
      }
    }
  }

  /// <summary>
  /// Writes alpha on the shared track and beam material assets, affecting every object that uses
  /// them.
  /// </summary>
  void SetMaterialsAlpha (float alpha)
  {
    trackCurveMaterial.SetFloat(ALPHA, alpha);
    foreach (var material in beamMaterials)
    {
      material.SetFloat(ALPHA, alpha);
    }
  }

  void UpdateIntroCamera (AutoSizeCamera autoSize, Vector3 angles, float t)
  {
    // For t from 0 to 1 the camera tilts from 0 to the edit rotation's x angle, the centre moves
    // from two screen heights down minus the full offset to zero, and zoom goes from 1.25 to 1.
    autoSize.transform.localRotation = Quaternion.Euler(angles.x * t, angles.y, angles.z);
    autoSize.center = new Vector2(0, Screen.height * (t - 1) * 2f) - autoSize.Offset * (1f - t);
    autoSize.zoom = 1.25f - 0.25f * t;
  }

  void OnApplicationPause (bool pause)
  {
    // Synchronises only when the app resumes, not when it pauses.
    if (!pause)
    {
      googlePlay.Synchronize();
    }
  }

  void OnAuthenticate (bool success)
  {
    // The sign-in result is stored so later Android starts try to authenticate only if the
    // previous attempt succeeded.
    config.ShouldLogIn = success;
    config.Save();
    if (success)
    {
      googlePlay.Synchronize();
    }
  }
}
