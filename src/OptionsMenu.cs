/*
 * Drives an options menu built as a ring of header buttons that open settings, progress,
 * clear-progress and about submenus, plus toggles and sliders that write straight into the shared
 * Config and Progress objects. Awake hides controls the current platform cannot use and adjusts
 * layout rotations to fit. Start finds the scene objects and defers Setup until Progress reports
 * loaded, so the controls show saved values before their listeners are attached. Opening or
 * closing a submenu fades CanvasGroups through per-group coroutines tracked in a dictionary, and
 * pans the container so the visible buttons sit at its centre. Each group's interactable flag is
 * set at once rather than when its fade ends, and it is the state that the open/close toggles and
 * the Cancel handling read to tell which submenu is open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// Guarantees the hitbox helper is present, because Awake fetches it with GetComponent and
/// OnPointerClick reads it without a null check.
/// </summary>
[RequireComponent(typeof(HandleSelectableOuterHitbox))]
[RequireComponent(typeof(RectTransform))]
public class OptionsMenu : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
    public Sounds sounds;

    public RectTransform container;
    public CanvasGroup menu;
    public CanvasGroup buttons;
    /// <summary>
    /// Each array lists the buttons one menu state should centre on; GetButtonsCenter ignores
    /// entries whose GameObject is inactive, so buttons hidden in Awake do not pull the centre off.
    /// </summary>
    public RectTransform[] topLevelMenu;
    public RectTransform[] settingsMenu;
    public RectTransform[] progressMenu;
    public RectTransform[] clearProgressMenu;
    public RectTransform[] aboutMenu;

    public CanvasGroup achievementsHeader;
    public Button openAchievements;
    public GameObject openAchievementsLoading;

    public CanvasGroup settingsHeader;
    public Button openSettings;

    public CanvasGroup aboutHeader;
    public Button openAbout;

    public CanvasGroup progressHeader;
    public Button openProgress;

    public CanvasGroup saveAndQuitHeader;
    public Button saveAndQuit;

    public CanvasGroup settings;
    public LayoutMenu settingsLayout;
    public Button launchConfigurationTool;
    public Toggle reduceMotion;
    public Toggle toggleFullScreen;
    public Toggle allowPortrait;
    public Slider musicVolume;
    public Slider soundsVolume;

    public CanvasGroup progressOptions;
    public LayoutMenu progressLayout;
    public Button openClearProgress;
    public CanvasGroup clearProgress;
    public Button yesClearProgress;
    public Button noClearProgress;
    public CanvasGroup otherProgressOptions;
    public Toggle cloudSave;
    public GameObject cloudSaveBox;
    public GameObject cloudSaveLoading;
    public Toggle unlockAllLevels;
    public Button switchProfile;

    public CanvasGroup about;
    public LayoutMenu aboutLayout;
    public Button moreGames;
    public Button rateTheGame;
    public Button credits;

    public ConnectionLine aboutToSettings;
    public ConnectionLine aboutToProgress;

    public Achievements achievements;
    public LevelSelect levelSelect;

    /// <summary>
    /// Store identifiers substituted into the rating links in OpenRateTheGame.
    /// </summary>
    public string googlePlayId;
    public string iTunesId;

    /// <summary>
    /// The pan coroutine currently running, kept so a new CenterOn can stop it. It is null once a
    /// pan finishes.
    /// </summary>
    private IEnumerator centerOnTransition;
    /// <summary>
    /// At most one fade coroutine per group. Starting a new fade stops the old one first, so two
    /// coroutines never write the same alpha.
    /// </summary>
    private Dictionary<CanvasGroup, Coroutine> groupActiveInactiveTransitions = new Dictionary<CanvasGroup, Coroutine>();

    protected AudioSource audio;
    Config config;
    FatController controller;
    GooglePlayGameServices googlePlay;
    Profiles profiles;
    protected Progress progress;

    HandleSelectableOuterHitbox handleSelectableOuterHitbox;

    /// <summary>
    /// Runs before Start and before any listener is wired, so every platform-based hiding below is
    /// already in place when Start checks which connection lines still have both ends active.
    /// </summary>
    protected virtual void Awake() {
        handleSelectableOuterHitbox = GetComponent<HandleSelectableOuterHitbox>();

        // When achievements are supported, the aboutToSettings line is hidden instead of the
        // achievements button.
        if (!achievements.IsSupported()) {
            openAchievements.gameObject.SetActive(false);
        } else {
            aboutToSettings.gameObject.SetActive(false);
        }

        // The portrait toggle is kept only on mobile devices whose model string does not contain
        // "iPad".
        if (!Application.isMobilePlatform || SystemInfo.deviceModel.Contains("iPad")) {
            allowPortrait.gameObject.SetActive(false);
        }

        if (Application.isMobilePlatform) {
            launchConfigurationTool.gameObject.SetActive(false);
            toggleFullScreen.gameObject.SetActive(false);
            saveAndQuit.gameObject.SetActive(false);
        } else {
            aboutToProgress.gameObject.SetActive(false);
        }

        if (Application.platform != RuntimePlatform.Android) {
            cloudSave.gameObject.SetActive(false);
        }

        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
            rateTheGame.gameObject.SetActive(false);
        }

        // These overrides run in order, and later ones overwrite earlier ones. With both buttons
        // hidden, settings ends at 220 and progress at 105. About passes through -40 and then 35,
        // and ends at -13.
        if (!openAchievements.gameObject.activeSelf) {
            settingsLayout.rotationAtCenter = 220;
            aboutLayout.rotationAtCenter = -40;
        }

        if (!saveAndQuit.gameObject.activeSelf) {
            aboutLayout.rotationAtCenter = 35;
            progressLayout.rotationAtCenter = 105;
        }

        if (!openAchievements.gameObject.activeSelf && !saveAndQuit.gameObject.activeSelf) {
            aboutLayout.rotationAtCenter = -13;
        }
    }

    /// <summary>
    /// The lookups run in Start, after every object's Awake. On the first enable, OnEnable runs
    /// before this, while config is still unassigned.
    /// </summary>
    void Start() {
        audio = GetComponent<AudioSource>();
        config = FindObjectOfType<Config>();
        controller = FindObjectOfType<FatController>();
        profiles = FindObjectOfType<Profiles>();
        progress = FindObjectOfType<Progress>();
        googlePlay = FindObjectOfType<GooglePlayGameServices>();

        // Connection lines with either end deactivated by Awake are hidden. The rest are laid out
        // now.
        var connectionLines = GetComponentsInChildren<ConnectionLine>();
        foreach (var line in connectionLines) {
            if (!line.start.gameObject.activeSelf || !line.end.gameObject.activeSelf) {
                line.gameObject.SetActive(false);
            } else {
                line.Layout();
            }
        }

        if (progress.Loaded) {
            Setup();
        } else {
            StartCoroutine(SetupWhenReady());
        }
    }

    /// <summary>
    /// Polls once per frame until the saved progress is loaded.
    /// </summary>
    IEnumerator SetupWhenReady() {
        while (!progress.Loaded) {
            yield return null;
        }

        Setup();
    }

    /// <summary>
    /// Listeners are removed before the saved values are assigned, so writing isOn or value does
    /// not fire the handlers. Those handlers would otherwise save config, close the level menu or
    /// play click sounds.
    /// </summary>
    protected virtual void Setup() {
        allowPortrait.onValueChanged.RemoveListener(SetAllowPortraitTo);
        cloudSave.onValueChanged.RemoveListener(SetCloudSaveTo);
        reduceMotion.onValueChanged.RemoveListener(SetReduceMotionTo);
        toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
        unlockAllLevels.onValueChanged.RemoveListener(SetUnlockAllLevelsTo);
        musicVolume.onValueChanged.RemoveListener(SetMusicVolumeTo);
        soundsVolume.onValueChanged.RemoveListener(SetSoundsVolumeTo);

        allowPortrait.isOn = config.AllowPortrait;
        // Cloud save shows as on only when the config asks for it and the platform user is already
        // signed in.
        cloudSave.isOn = config.CloudSave && Social.localUser.authenticated;
        reduceMotion.isOn = config.ReduceMotion;
        toggleFullScreen.isOn = Screen.fullScreen;
        unlockAllLevels.isOn = progress.UnlockAllLevels;
        musicVolume.value = config.MusicVolume;
        soundsVolume.value = config.SoundsVolume;

        allowPortrait.onValueChanged.AddListener(SetAllowPortraitTo);
        cloudSave.onValueChanged.AddListener(SetCloudSaveTo);
        reduceMotion.onValueChanged.AddListener(SetReduceMotionTo);
        toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);
        unlockAllLevels.onValueChanged.AddListener(SetUnlockAllLevelsTo);
        musicVolume.onValueChanged.AddListener(SetMusicVolumeTo);
        soundsVolume.onValueChanged.AddListener(SetSoundsVolumeTo);
    }

    /// <summary>
    /// Every listener added here has a matching removal in OnDisable, so repeated enable/disable
    /// cycles do not stack duplicate handlers.
    /// </summary>
    protected virtual void OnEnable() {
        openAchievementsLoading.SetActive(false);
        cloudSaveBox.SetActive(true);
        cloudSaveLoading.SetActive(false);
        openAchievements.onClick.AddListener(OpenAchievements);
        openSettings.onClick.AddListener(OpenOrCloseSettings);
        openAbout.onClick.AddListener(OpenOrCloseAbout);
        openProgress.onClick.AddListener(OpenOrCloseProgress);
        saveAndQuit.onClick.AddListener(SaveAndQuit);
        openClearProgress.onClick.AddListener(OpenOrCloseClearProgress);
        allowPortrait.onValueChanged.AddListener(SetAllowPortraitTo);
        cloudSave.onValueChanged.AddListener(SetCloudSaveTo);
        launchConfigurationTool.onClick.AddListener(LaunchConfigurationTool);
        reduceMotion.onValueChanged.AddListener(SetReduceMotionTo);
        toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);
        unlockAllLevels.onValueChanged.AddListener(SetUnlockAllLevelsTo);
        switchProfile.onClick.AddListener(SwitchProfile);
        musicVolume.onValueChanged.AddListener(SetMusicVolumeTo);
        soundsVolume.onValueChanged.AddListener(SetSoundsVolumeTo);
        yesClearProgress.onClick.AddListener(ClearProgress);
        noClearProgress.onClick.AddListener(CloseClearProgress);
        moreGames.onClick.AddListener(OpenMoreGames);
        rateTheGame.onClick.AddListener(OpenRateTheGame);
        credits.onClick.AddListener(ShowCredits);

        // A duration of 0 takes the immediate path, which never reads config. That matters because
        // config is still null on the first enable, before Start assigns it.
        SetGroupActive(achievementsHeader, 0);
        SetGroupActive(settingsHeader, 0);
        SetGroupActive(aboutHeader, 0);
        SetGroupActive(progressHeader, 0);
        SetGroupActive(saveAndQuitHeader, 0);

        SetGroupInactive(settings, 0);
        SetGroupInactive(progressOptions, 0);
        SetGroupInactive(clearProgress, 0);
        SetGroupInactive(otherProgressOptions, 0);
        SetGroupInactive(about, 0);

        // Snaps the container to the top-level buttons with no animation, so the menu always
        // reopens at the root.
        CenterOn(topLevelMenu, 0);
        // The lines are gathered now but laid out only after the delay inside
        // LayoutConnectionLines.
        StartCoroutine(LayoutConnectionLines(GetComponentsInChildren<ConnectionLine>()));
        // This coroutine ends by itself once the component is disabled, because its loop checks
        // enabled.
        StartCoroutine(UpdateFullScreenState());
    }

    protected virtual void OnDisable() {
        openAchievements.onClick.RemoveListener(OpenAchievements);
        openSettings.onClick.RemoveListener(OpenOrCloseSettings);
        openAbout.onClick.RemoveListener(OpenOrCloseAbout);
        openProgress.onClick.RemoveListener(OpenOrCloseProgress);
        saveAndQuit.onClick.RemoveListener(SaveAndQuit);
        openClearProgress.onClick.RemoveListener(OpenOrCloseClearProgress);
        allowPortrait.onValueChanged.RemoveListener(SetAllowPortraitTo);
        cloudSave.onValueChanged.RemoveListener(SetCloudSaveTo);
        launchConfigurationTool.onClick.RemoveListener(LaunchConfigurationTool);
        reduceMotion.onValueChanged.RemoveListener(SetReduceMotionTo);
        toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
        unlockAllLevels.onValueChanged.RemoveListener(SetUnlockAllLevelsTo);
        switchProfile.onClick.RemoveListener(SwitchProfile);
        musicVolume.onValueChanged.RemoveListener(SetMusicVolumeTo);
        soundsVolume.onValueChanged.RemoveListener(SetSoundsVolumeTo);
        yesClearProgress.onClick.RemoveListener(ClearProgress);
        noClearProgress.onClick.RemoveListener(CloseClearProgress);
        moreGames.onClick.RemoveListener(OpenMoreGames);
        rateTheGame.onClick.RemoveListener(OpenRateTheGame);
        credits.onClick.RemoveListener(ShowCredits);
    }

    /// <summary>
    /// If the user signs out while cloud save is on, the toggle is cleared. That assignment fires
    /// SetCloudSaveTo(false), which records CloudSave as false and saves.
    /// </summary>
    void Update() {
        if (cloudSave.isOn && !Social.localUser.authenticated) {
            cloudSave.isOn = false;
        }

        // Cancel closes the innermost open submenu, but only while the level select menu accepts
        // input.
        if (levelSelect.ui.menu.interactable && Input.GetButtonDown("Cancel")) {
            CloseSubmenu();
        }
    }

    /// <summary>
    /// Waits one frame and then until the end of the following frame before laying out, so the
    /// lines are placed after that frame's UI updates.
    /// </summary>
    protected IEnumerator LayoutConnectionLines(ConnectionLine[] lines) {
        yield return null;
        yield return new WaitForEndOfFrame();

        foreach (var line in lines) {
            line.Layout();
        }
    }

    /// <summary>
    /// Averages the anchoredPosition of the active rects. For example, active buttons at (100, 0)
    /// and (-100, 200) give (0, 100). If none are active, the count stays 0 and the division is
    /// skipped, so zero is returned.
    /// </summary>
    Vector2 GetButtonsCenter(RectTransform[] rects) {
        Vector2 v = Vector2.zero;

        int count = 0;
        foreach (var rect in rects) {
            if (rect.gameObject.activeSelf) {
                v += rect.anchoredPosition;
                count++;
            }
        }

        if (count > 0) {
            v /= count;
        }

        return v;
    }

    /// <summary>
    /// The container moves to the negated centre. A button centre of (0, 100) puts the container at
    /// (0, -100), which brings those buttons to the container's origin. Any pan still running is
    /// stopped first.
    /// </summary>
    protected void CenterOn(RectTransform[] buttons, float duration = 1) {
        var position = -GetButtonsCenter(buttons);

        if (centerOnTransition != null) {
            StopCoroutine(centerOnTransition);
        }

        if (duration <= 0) {
            CenterOnImmediately(position);
        } else {
            StartCoroutine(centerOnTransition = CenterOnTransition(position, duration));
        }
    }

    /// <summary>
    /// Uses unscaled time, so the pan still runs if Time.timeScale is 0.
    /// </summary>
    IEnumerator CenterOnTransition(Vector2 position, float duration) {
        var initialAnchoredPosition = container.anchoredPosition;
        var finalAnchoredPosition = position;

        var elapsed = 0f;

        // Reduced motion halves the duration and replaces the glide with a single jump. With the
        // default 1 second, the container holds still for 0.25 s and then jumps to the target.
        if (config.ReduceMotion) {
            duration *= 0.5f;
        }

        while (elapsed < duration) {
            elapsed += Time.unscaledDeltaTime;
            var t = elapsed / duration;

            if (config.ReduceMotion) {
                if (t < 0.5f) {
                    container.anchoredPosition = initialAnchoredPosition;
                } else {
                    container.anchoredPosition = finalAnchoredPosition;
                }
            } else {
                container.anchoredPosition = Vector2.Lerp(initialAnchoredPosition, finalAnchoredPosition, Easing.Cubic.InOut(t));
            }

            yield return null;
        }

        // Sets the exact target after the loop, because the last eased frame can stop short of it.
        container.anchoredPosition = finalAnchoredPosition;

        centerOnTransition = null;
    }

    void CenterOnImmediately(Vector2 position) {
        container.anchoredPosition = position;
    }

    /// <summary>
    /// Stops and forgets the group's tracked fade, if one exists. A group with no entry is left
    /// untouched.
    /// </summary>
    void StopGroupActiveInactiveTransition(CanvasGroup group) {
        if (groupActiveInactiveTransitions.ContainsKey(group)) {
            var previousTransition = groupActiveInactiveTransitions[group];
            StopCoroutine(previousTransition);
            groupActiveInactiveTransitions.Remove(group);
        }
    }

    /// <summary>
    /// interactable is set before the fade starts. The Open/Close toggles and CloseSubmenu
    /// therefore see the new state immediately, even mid-animation.
    /// </summary>
    protected void SetGroupActive(CanvasGroup group, float duration = 1) {
        StopGroupActiveInactiveTransition(group);
        group.interactable = true;

        if (duration <= 0) {
            SetGroupActiveImmediately(group);
        } else {
            if (config.ReduceMotion) {
                groupActiveInactiveTransitions[group] = StartCoroutine(SetGroupActiveTransitionWithReducedMotion(group, duration));
            } else {
                groupActiveInactiveTransitions[group] = StartCoroutine(SetGroupActiveTransition(group, duration));
            }
        }
    }

    /// <summary>
    /// The eased value is divided by 0.5, which doubles it and compresses the fade-in into the
    /// first half of the duration. From the halfway point on, alpha is pinned to 1. No final alpha
    /// is written after the loop.
    /// </summary>
    IEnumerator SetGroupActiveTransition(CanvasGroup group, float duration) {
        var elapsed = 0f;

        var originalAlpha = group.alpha;
        var oneMinusOriginalAlpha = 1 - group.alpha;

        while (elapsed < duration) {
            elapsed += Time.unscaledDeltaTime;
            var t = elapsed / duration;

            if (t < 0.5f) {
                group.alpha = originalAlpha + (oneMinusOriginalAlpha * Easing.Cubic.InOut(t) / 0.5f);
            } else {
                group.alpha = 1;
            }

            yield return null;
        }
    }

    /// <summary>
    /// With the duration halved, the lerp factor t*4-3 is clamped by Mathf.Lerp. Alpha stays at its
    /// starting value until the eased t reaches 0.75 and reaches 1 at t = 1. At t = 0.875, for
    /// instance, a group starting at 0 sits at 0.5.
    /// </summary>
    IEnumerator SetGroupActiveTransitionWithReducedMotion(CanvasGroup group, float duration) {
        var elapsed = 0f;

        var originalAlpha = group.alpha;
        duration *= 0.5f;

        while (elapsed < duration) {
            elapsed += Time.unscaledDeltaTime;
            var t = Easing.Cubic.InOut(elapsed / duration);

            group.alpha = Mathf.Lerp(originalAlpha, 1.0f, t * 4 - 3);

            // From the eased midpoint on, the whole menu's alpha follows this group. Paired with
            // the reduced-motion fade-out below, the menu dips to 0 and comes back instead of
            // moving.
            if (t >= 0.5f) {
                menu.alpha = group.alpha;
            }

            yield return null;
        }
    }

    void SetGroupActiveImmediately(CanvasGroup group) {
        group.alpha = 1;
    }

    /// <summary>
    /// Mirrors SetGroupActive: input is cut off at once, and only the visual fade is deferred.
    /// </summary>
    protected void SetGroupInactive(CanvasGroup group, float duration = 1) {
        StopGroupActiveInactiveTransition(group);
        group.interactable = false;
        
        if (duration <= 0) {
            SetGroupInactiveImmediately(group);
        } else {
            if (config.ReduceMotion) {
                groupActiveInactiveTransitions[group] = StartCoroutine(SetGroupInactiveTransitionWithReducedMotion(group, duration));
            } else {
                groupActiveInactiveTransitions[group] = StartCoroutine(SetGroupInactiveTransition(group, duration));
            }
        }
    }

    /// <summary>
    /// Holds the starting alpha for the first half of the duration. It then subtracts 0.5 from the
    /// eased value and divides by 0.5, mapping the second half onto a fade toward 0. Incoming
    /// groups fade in during the first half, so both sets are briefly visible together.
    /// </summary>
    IEnumerator SetGroupInactiveTransition(CanvasGroup group, float duration) {
        var elapsed = 0f;

        var originalAlpha = group.alpha;

        while (elapsed < duration) {
            elapsed += Time.unscaledDeltaTime;
            var t = elapsed / duration;

            if (t < 0.5f) {
                group.alpha = originalAlpha;
            } else {
                group.alpha = originalAlpha * (1 - ((Easing.Cubic.InOut(t) - 0.5f) / 0.5f));
            }

            yield return null;
        }
    }

    /// <summary>
    /// The lerp factor t*4 is clamped, so alpha reaches 0 once the eased t passes 0.25. While t is
    /// below 0.5, the whole menu's alpha follows this group down.
    /// </summary>
    IEnumerator SetGroupInactiveTransitionWithReducedMotion(CanvasGroup group, float duration) {
        var elapsed = 0f;

        var originalAlpha = group.alpha;
        duration *= 0.5f;

        while (elapsed < duration) {
            elapsed += Time.unscaledDeltaTime;
            var t = Easing.Cubic.InOut(elapsed / duration);

            group.alpha = Mathf.Lerp(originalAlpha, 0, t * 4);

            if (t < 0.5f) {
                menu.alpha = group.alpha;
            }

            yield return null;
        }
    }

    void SetGroupInactiveImmediately(CanvasGroup group) {
        group.alpha = 0;
    }

    /// <summary>
    /// When the user is not signed in, shows a loading indicator and signs in first. The callback
    /// opens the achievements UI.
    /// </summary>
    void OpenAchievements() {
        if (Social.localUser.authenticated) {
            Social.Active.ShowAchievementsUI();
        } else {
            openAchievementsLoading.SetActive(true);
            Social.localUser.Authenticate(OnAuthenticatedShowAchievements);
        }
    }

    /// <summary>
    /// The indicator is hidden whatever the outcome. Only a successful sign-in records ShouldLogIn
    /// and opens the UI.
    /// </summary>
    void OnAuthenticatedShowAchievements(bool success) {
        openAchievementsLoading.SetActive(false);
        if (success) {
            config.ShouldLogIn = true;
            config.Save();
            Social.Active.ShowAchievementsUI();
        }
    }

    /// <summary>
    /// The settings group's interactable flag serves as its open/closed state. The same pattern is
    /// used for progress, about and clear-progress.
    /// </summary>
    void OpenOrCloseSettings() {
        if (settings.interactable) {
            CloseSettings();
        } else {
            OpenSettings();
        }
    }

    /// <summary>
    /// The settings header itself stays visible while the other headers fade out, so it can be
    /// clicked again to close.
    /// </summary>
    void OpenSettings() {
        SetGroupInactive(achievementsHeader);
        SetGroupInactive(aboutHeader);
        SetGroupInactive(progressHeader);
        SetGroupInactive(saveAndQuitHeader);
        SetGroupActive(settings);
        CenterOn(settingsMenu);
        sounds.Play(sounds.menu_open_submenu, audio);
    }

    void CloseSettings() {
        SetGroupActive(achievementsHeader);
        SetGroupActive(aboutHeader);
        SetGroupActive(progressHeader);
        SetGroupActive(saveAndQuitHeader);
        SetGroupInactive(settings);
        CenterOn(topLevelMenu);
        sounds.Play(sounds.menu_close_submenu, audio);
    }

    void OpenOrCloseProgress() {
        if (progressOptions.interactable) {
            CloseProgress();
        } else {
            OpenProgress();
        }
    }

    /// <summary>
    /// Shows two groups at once: the progress options and the other progress controls that
    /// clear-progress later hides.
    /// </summary>
    void OpenProgress() {
        SetGroupInactive(achievementsHeader);
        SetGroupInactive(aboutHeader);
        SetGroupInactive(settingsHeader);
        SetGroupInactive(saveAndQuitHeader);
        SetGroupActive(progressOptions);
        SetGroupActive(otherProgressOptions);
        CenterOn(progressMenu);
        sounds.Play(sounds.menu_open_submenu, audio);
    }

    void CloseProgress() {
        SetGroupActive(achievementsHeader);
        SetGroupActive(aboutHeader);
        SetGroupActive(settingsHeader);
        SetGroupActive(saveAndQuitHeader);
        SetGroupInactive(progressOptions);
        SetGroupInactive(otherProgressOptions);
        CenterOn(topLevelMenu);
        sounds.Play(sounds.menu_close_submenu, audio);
    }

    void OpenOrCloseAbout() {
        if (about.interactable) {
            CloseAbout();
        } else {
            OpenAbout();
        }
    }

    void OpenAbout() {
        SetGroupInactive(achievementsHeader);
        SetGroupInactive(progressHeader);
        SetGroupInactive(settingsHeader);
        SetGroupInactive(saveAndQuitHeader);
        SetGroupActive(about);
        CenterOn(aboutMenu);
        sounds.Play(sounds.menu_open_submenu, audio);
    }

    void CloseAbout() {
        SetGroupActive(achievementsHeader);
        SetGroupActive(progressHeader);
        SetGroupActive(settingsHeader);
        SetGroupActive(saveAndQuitHeader);
        SetGroupInactive(about);
        CenterOn(topLevelMenu);
        sounds.Play(sounds.menu_close_submenu, audio);
    }

    void OpenOrCloseClearProgress() {
        if (clearProgress.interactable) {
            CloseClearProgress();
        } else {
            OpenClearProgress();
        }
    }

    /// <summary>
    /// Nested inside the progress submenu, so progressOptions stays interactable. CloseSubmenu
    /// checks clearProgress first, so Cancel backs out one level at a time.
    /// </summary>
    void OpenClearProgress() {
        SetGroupInactive(progressHeader);
        SetGroupInactive(otherProgressOptions);
        SetGroupActive(clearProgress);
        CenterOn(clearProgressMenu);
        sounds.Play(sounds.menu_open_submenu, audio);
    }

    void CloseClearProgress() {
        SetGroupActive(progressHeader);
        SetGroupActive(otherProgressOptions);
        SetGroupInactive(clearProgress);
        CenterOn(progressMenu);
        sounds.Play(sounds.menu_close_submenu, audio);
    }

    /// <summary>
    /// Only reachable off mobile, because Awake hides this button on mobile platforms.
    /// </summary>
    void SaveAndQuit() {
        Application.Quit();
    }

    /// <summary>
    /// Settings toggles save immediately, unlike the volume sliders, which are delayed.
    /// </summary>
    void SetAllowPortraitTo(bool enabled) {
        config.AllowPortrait = enabled;
        config.Save();
        sounds.Play(sounds.button_click, audio);
    }

    void SetCloudSaveTo(bool enabled) {
        if (enabled) {
            if (Social.localUser.authenticated) {
                OnAuthenticatedEnableCloudSave(true);
            } else {
                cloudSave.isOn = false;
                cloudSaveLoading.SetActive(true);
                cloudSaveBox.SetActive(false);
                Social.localUser.Authenticate(OnAuthenticatedEnableCloudSave);
            }
        } else {
            config.CloudSave = false;
            config.Save();
        }

        sounds.Play(sounds.button_click, audio);
    }

    /// <summary>
    /// Called directly when already signed in, or as the sign-in callback. The indicator and
    /// checkbox are restored either way.
    /// </summary>
    void OnAuthenticatedEnableCloudSave(bool success) {
        cloudSaveLoading.SetActive(false);
        cloudSaveBox.SetActive(true);
        if (success) {
            config.CloudSave = true;
            config.ShouldLogIn = true;
            config.Save();
            // After syncing, each profile is reconciled. If neither copy exists, it is skipped. If
            // only the local copy exists, it is uploaded. If only the cloud copy exists, it is
            // written locally. If both exist, the cloud copy is merged into the local one, the
            // local file is saved on Replace or Merge, and the local state is uploaded in every
            // case.
            googlePlay.Synchronize((synchronized) => {
                foreach (var profile in profiles.GetAll()) {
                    var cloudState = googlePlay.GetGameState(profile.id);
                    var localRepository = new FilePersistence<GameState>(Path.Combine(Application.persistentDataPath, profile.id), "progress");
                    var localState = localRepository.Load();

                    if (cloudState == null && localState == null) {
                        continue;
                    } else if (cloudState == null) {
                        googlePlay.SetGameState(profile.id, localState);
                    } else if (localState == null) {
                        localRepository.Save(cloudState);
                    } else {
                        switch (localState.MergeIn(cloudState)) {
                            case GameState.MergeResult.Ignore:
                                break;
                            case GameState.MergeResult.Replace:
                            case GameState.MergeResult.Merge:
                                localRepository.Save(localState);
                                break;
                        }

                        googlePlay.SetGameState(profile.id, localState);
                    }
                }
            });
            // Turns the toggle on only after a successful sign-in, reversing the reset done in
            // SetCloudSaveTo.
            cloudSave.isOn = true;
        }
    }

    /// <summary>
    /// On Windows, Linux and macOS players, relaunches the game with the -show-screen-selector
    /// argument and then quits. The macOS path points at the executable inside the bundle's MacOS
    /// folder. On any other platform it returns without quitting.
    /// </summary>
    static void LaunchConfigurationTool() {
        switch (Application.platform) {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.LinuxPlayer:
                Process.Start(Process.GetCurrentProcess().MainModule.FileName, "-show-screen-selector");
                break;
            case RuntimePlatform.OSXPlayer:
                var startInfo = new ProcessStartInfo(Application.dataPath + "/MacOS/Cosmic Express", "-show-screen-selector");
                startInfo.UseShellExecute = false;
                Process.Start(startInfo);
                break;
            default:
                return;

        }
        Application.Quit();
    }

    void SetReduceMotionTo(bool reduceMotion) {
        config.ReduceMotion = reduceMotion;
        config.Save();
        sounds.Play(sounds.button_click, audio);
    }

    /// <summary>
    /// Polls each frame for full-screen changes made outside the toggle. The listener is detached
    /// while the toggle is updated, so the resize and save in SetFullScreenTo do not run.
    /// </summary>
    IEnumerator UpdateFullScreenState() {
        var previousFullScreen = Screen.fullScreen;
        while (enabled) {
            if (Screen.fullScreen != previousFullScreen) {
                toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
                toggleFullScreen.isOn = Screen.fullScreen;
                toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);
                previousFullScreen = Screen.fullScreen;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Entering full screen first stores the current window size, then switches to the display's
    /// current resolution. Leaving full screen restores that stored size. If no positive size was
    /// ever stored, it only clears full-screen mode.
    /// </summary>
    void SetFullScreenTo(bool fullScreen) {
        if (fullScreen) {
            config.WindowWidth = Screen.width;
            config.WindowHeight = Screen.height;
            config.Save();
            Resolution resolution = Screen.currentResolution;
            Screen.SetResolution(resolution.width, resolution.height, true);
        } else {
            if (config.WindowWidth <= 0 || config.WindowHeight <= 0) {
                Screen.fullScreen = false;
            } else {
                Screen.SetResolution(config.WindowWidth, config.WindowHeight, false);
            }
        }

        // On desktop, the frame rate cap is set to the display's refresh rate after each switch.
        if (!Application.isMobilePlatform) {
            Application.targetFrameRate = Screen.currentResolution.refreshRate;
        }

        sounds.Play(sounds.button_click, audio);
    }

    /// <summary>
    /// The level select menu is closed after saving, not left open.
    /// </summary>
    protected void SetUnlockAllLevelsTo(bool unlocked) {
        progress.UnlockAllLevels = unlocked;
        progress.Save();
        levelSelect.CloseMenu();
        sounds.Play(sounds.button_click, audio);
    }

    /// <summary>
    /// Volume changes update config immediately, but the save is debounced through SaveConfig.
    /// </summary>
    void SetMusicVolumeTo(float value) {
        config.MusicVolume = value;
        SaveConfig();
    }

    void SetSoundsVolumeTo(float value) {
        config.SoundsVolume = value;
        SaveConfig();
    }

    IEnumerator saveConfig = null;

    /// <summary>
    /// Each call restarts a 0.5 second timer. While a slider is being dragged, config is saved
    /// once, 0.5 s after the last change.
    /// </summary>
    void SaveConfig() {
        if (saveConfig != null) {
            StopCoroutine(saveConfig);
        }

        StartCoroutine(saveConfig = SaveConfigTransition());
    }

    IEnumerator SaveConfigTransition() {
        yield return new WaitForSeconds(0.5f);
        config.Save();
        saveConfig = null;
    }

    /// <summary>
    /// Input to both groups is cut before the fade, so no other button can be pressed while
    /// progress is being cleared.
    /// </summary>
    protected void ClearProgress() {
        menu.interactable = false;
        buttons.interactable = false;
        StartCoroutine(ClearProgressTransition());
    }

    /// <summary>
    /// Fades the menu out over 0.5 unscaled seconds and forces alpha to exactly 0. Only then does
    /// it clear progress and return to the title screen.
    /// </summary>
    IEnumerator ClearProgressTransition() {
        var elapsed = 0f;
        while (elapsed < 0.5f) {
            elapsed += Time.unscaledDeltaTime;
            var t = elapsed / 0.5f;

            menu.alpha = 1 - Easing.Cubic.Out(t);
            yield return null;
        }

        menu.alpha = 0;

        progress.Clear();
        controller.ShowTitleScreen();
    }

    /// <summary>
    /// Input is disabled and the title screen is told to offer multiple slots. A sync is started
    /// with no callback before the fade to the title screen.
    /// </summary>
    void SwitchProfile() {
        menu.interactable = false;
        buttons.interactable = false;
        TitleScreen.forceMultipleSlots = true;
        googlePlay.Synchronize(null);
        StartCoroutine(SwitchProfileTransition());
        sounds.Play(sounds.button_click, audio);
    }

    IEnumerator SwitchProfileTransition() {
        var elapsed = 0f;
        while (elapsed < 0.5f) {
            elapsed += Time.unscaledDeltaTime;
            var t = elapsed / 0.5f;

            menu.alpha = 1 - Easing.Cubic.Out(t);
            yield return null;
        }

        menu.alpha = 0;
        controller.ShowTitleScreen();
    }

    /// <summary>
    /// The link carries a platform tag: "android" or "ios" on those players, and "pc" everywhere
    /// else.
    /// </summary>
    void OpenMoreGames() {
        string platform = "pc";
        if (Application.platform == RuntimePlatform.Android) {
            platform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            platform = "ios";
        }
        Application.OpenURL(String.Format("http://www.publisher.example/games/more/?platform={0}&from=cosmic", platform));
    }

    /// <summary>
    /// Only Android and iPhone players open a store page. Elsewhere nothing happens, and Awake
    /// hides this button there.
    /// </summary>
    void OpenRateTheGame() {
        if (Application.platform == RuntimePlatform.Android) {
            Application.OpenURL(String.Format("market://details?id={0}", googlePlayId));
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            Application.OpenURL(String.Format("itms-apps://itunes.apple.com/app/viewContentsUserReviews?id={0}", iTunesId));
        }
    }

    void ShowCredits() {
        controller.ShowCredits();
        sounds.Play(sounds.button_click, audio);
    }

    public void OnPointerDown(PointerEventData eventData) {
    }

    public void OnPointerUp(PointerEventData eventData) {
    }

    /// <summary>
    /// A click on the menu background closes the innermost submenu, unless the hitbox helper
    /// reports that a selectable took the click.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        if (handleSelectableOuterHitbox.HasStolenFocus) {
            return;
        }
        CloseSubmenu();
    }

    /// <summary>
    /// Checks the deepest level first: clear-progress, then progress, settings and about. With no
    /// submenu open, it closes the level select menu itself.
    /// </summary>
    protected virtual void CloseSubmenu() {
        if (clearProgress.interactable) {
            CloseClearProgress();
        } else if (progressOptions.interactable) {
            CloseProgress();
        } else if (settings.interactable) {
            CloseSettings();
        } else if (about.interactable) {
            CloseAbout();
        } else {
            levelSelect.CloseMenu();
        }
    }
}
