/*
 * Builds and keeps up the level-select map. Once Progress has loaded, Setup gives each LevelIcon a
 * locked, unlocked or completed state from saved progress and the connection gates, hides packs
 * with no visible level, and uses per-pack icon bounds to cap zoom. It then centres the view and
 * starts delayed tweens for a just-completed level and any newly reached pack. Most animation
 * coroutines first wait until controller.Transitioning is false, so their delays count from the
 * end of the scene transition. OnProgressChange reruns the state pass without animation, and
 * Update keeps the scroll rect's zoom limits matched to the viewport.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class LevelSelect : MonoBehaviour {
	/// <summary>
	/// The delays chain into one sequence: the completed mark bounces for 0.75s from 0, the line
	/// grows from about 0.25 to 0.75, the lock shrinks from about 0.75 to 1.05, the unlocked label
	/// grows from about 1.05 to 1.35, and the pulse starts at about 1.35.
	/// </summary>
	private const float completeAnimationDelay = 0f;
	private const float completeAnimationDuration = 0.75f;
	private const float lineAnimationDelay = 0.24975f;
	private const float lineAnimationDuration = 0.5f;
	private const float unlockAnimationDelay = 0.74975f;
	private const float unlockAnimationDuration = 0.3f;
	private const float showUnlockedLabelAnimationDelay = 1.0497501f;
	private const float showUnlockedLabelAnimationDuration = 0.3f;
	private const float pulseAnimationDelay = 1.34975f;
	private const float fadeInDuration = 2f;
	private const float fadeInDelayIncrement = 0.1f;
	private const float bonusFadeInDuration = 1f;
	private const float monolithAnimationDuration = 1f;

	public Sounds sounds;
	public LevelDatabase levels;
	public LevelIcon levelIcon;
	public LevelConnectionLine levelConnectionLine;
	public PackName packName;
	public RectTransform container;
	public CanvasGroup group;
	public RectMask2D mask;
	public ScrollRectWithZoom scrollRect;
	public Button clearProgressButton;
	public Button rateTheGameButton;
	public RateTheGamePopup rateTheGamePopup;
	public LevelSelectButtons ui;
	public Vector2 centerOnPackPadding;
	/// <summary>
	/// Set true while a new pack fades in, and cleared by ClearShowingPackUnlockAnimation once the
	/// whole fade has had time to finish.
	/// </summary>
	public bool showingPackUnlockAnimation;

	private new AudioSource audio;
	private AutoSizeRectTransform autoSize;
	private FatController controller;
	private Progress progress;
	private LevelIcon[] icons;
	private LevelConnectionLine[] lines;
	private PackName[] packs;
	/// <summary>
	/// Height of the shortest pack's icon bounds, found in Setup; PositiveInfinity means no bounds
	/// were found, and UpdateMaximumScale then leaves the maximum zoom alone.
	/// </summary>
	private float minimumPackHeight;

	private void Awake () {
		// These arrays are filled once and reused by every pass and listener; by default
		// GetComponentsInChildren skips objects that are inactive at this point.
		icons = GetComponentsInChildren<LevelIcon>();
		lines = GetComponentsInChildren<LevelConnectionLine>();
		packs = GetComponentsInChildren<PackName>();
		audio = GetComponent<AudioSource>();

		mask.enabled = true;
	}

	private void Start () {
		controller = FindObjectOfType<FatController>();
		progress = FindObjectOfType<Progress>();
		autoSize = container.GetComponent<AutoSizeRectTransform>();

		// Subscribed before setup so later progress changes re-sync the map through
		// OnProgressChange.
		progress.onChange.AddListener(OnProgressChange);

		clearProgressButton.gameObject.SetActive(false);

		showingPackUnlockAnimation = false;

		if (progress.Loaded) {
			Setup();
		} else {
			// Progress may still be loading, so the coroutine polls once per frame and runs Setup
			// exactly once it reports Loaded.
			StartCoroutine(SetupWhenReady());
		}
	}

	private IEnumerator SetupWhenReady () {
		while (!progress.Loaded) {
			yield return null;
		}
		Setup();
	}

	private void Setup () {
		// The just-completed values are read into locals before progress.ShowedCompletedLevel()
		// runs, so the rest of Setup works from the values as they stood on entry.
		int lastPlayed = progress.LastPlayed;
		int justCompleted = progress.JustCompleted;
		DoorExitType justCompletedType = progress.JustCompletedType;
		bool justCompletedSecret = progress.JustCompletedSecret;

		bool playedNewPackUnlockAnimation = false;
		int completedPackCount = progress.CompletedPackCount();

		progress.ShowedCompletedLevel();

		// The rate button appears only on supported platforms, after at least one pack is
		// complete, and only until the player answers the popup.
		if (RateTheGamePopup.IsPlatformSupported() && completedPackCount > 0 && !progress.ShouldHideRateTheGameButton()) {
			rateTheGameButton.gameObject.SetActive(true);

			StartCoroutine("CloseRateTheGamePopupOnPointerDown");

			if (!progress.HasSeenRateTheGameButton()) {
				//show the alert triangle
				progress.SawRateTheGameButton();
				progress.Save();
				rateTheGameButton.animator.SetBool("Pulsing", true);
			}
		}

		//NOTE: sometimes there are packs that don't appear to have any visible levels and
		//should be hidden. this array of bools checks if any level appeared for each level pack
		bool[] hasLevelForLevelPack = new bool[levels.Packs.Count];

		// An icon counts as completed if either its primary or its secondary exit is done;
		// otherwise the gate logic in IsUnlocked decides. Locked icons get their button and
		// animator disabled so they ignore input.
		foreach (var icon in icons) {
			if (progress.IsCompleted(icon.index) || progress.IsSecondaryCompleted(icon.index)) {
				icon.state = LevelIconState.Completed;
			} else {
				icon.state = IsUnlocked(icon) ? LevelIconState.Unlocked : LevelIconState.Locked;
			}

			if (icon.state != LevelIconState.Locked) {
				var metadata = levels.Metadata[icon.index];
				hasLevelForLevelPack[metadata.pack] = true;
			}

			AutoShowStarBorders(icon);

			Animator animator = icon.animator;
			bool interactable = icon.state != LevelIconState.Locked;
			icon.button.enabled = interactable;
			animator.enabled = interactable;

			icon.SyncState();
		}

		//NOTE: to hide packs without any visible levels
		foreach (var icon in icons) {
			var metadata = levels.Metadata[icon.index];
			if (!hasLevelForLevelPack[metadata.pack]) {
				icon.gameObject.SetActive(false);
			}
		}

		//NOTE: to hide packs without any visible levels
		foreach (var packName in packs) {
			packName.gameObject.SetActive(hasLevelForLevelPack[packName.index]);
		}

		// Makes the level reached from the first level pulse while it is still only unlocked.
		foreach (var line in lines) {
			//animate the first level
			if (line.from.index == levels.First && line.to.state == LevelIconState.Unlocked) {
				line.to.animator.SetBool("Pulse", true);
			}
		}

		// Must run before the bounds pass below, which reads the sized icon rects.
		autoSize.AutoSizeContainer();

		//do the scaling *after* the icons have been sized, but *before* they are animated in.

		//KLUDGE: note that we use icons as markers to determine the pack bounds because the icon rects are supposed to be whole numbers
		//and the pack height includes lots of decimals and that messes up the backed position at the end
		Dictionary<int, Rect> packBounds = new Dictionary<int, Rect>();

		// Pack bounds are built in container-local space from active icons only. For example, an
		// icon at (100,50) with rect (-40,-40)..(40,40) and scale 1 adds (60,10)..(140,90) to its
		// pack's rect.
		foreach (var icon in icons) {
			if (!icon.gameObject.activeSelf) {
				continue;
			}

			var metadata = levels.Metadata[icon.index];

			RectTransform rectTransform = icon.transform as RectTransform;
			Rect rect = rectTransform.rect;

			Vector2 position = rectTransform.localPosition;
			Vector2 scale = rectTransform.localScale;

			Vector2 min = position + Vector2.Scale(rect.min, scale);
			Vector2 max = position + Vector2.Scale(rect.max, scale);

			if (packBounds.ContainsKey(metadata.pack)) {
				Rect packRect = packBounds[metadata.pack];
				packRect.min = Vector2.Min(packRect.min, min);
				packRect.max = Vector2.Max(packRect.max, max);
				packBounds[metadata.pack] = packRect;
			} else {
				packBounds[metadata.pack] = new Rect(min, max - min);
			}
		}

		// If no icon is active, this stays at PositiveInfinity.
		minimumPackHeight = float.PositiveInfinity;

		foreach (var packRect in packBounds.Values) {
			if (packRect.height < minimumPackHeight) {
				minimumPackHeight = packRect.height;
			}
		}

		UpdateMaximumScale();

		//KLUDGE: scales can get to be out of sync for scroll rect
		scrollRect.minimumScale = Mathf.Min(
			scrollRect.viewport.rect.size.x / scrollRect.content.rect.size.x,
			scrollRect.viewport.rect.size.y / scrollRect.content.rect.size.y,
			scrollRect.maximumScale
		);
		// A saved scale of 0 means none was stored; the default sizes the view so the smaller
		// viewport side maps to 1200 units, e.g. 600/1200 = 0.5, clamped to the limits.
		if (progress.LevelSelectScale == 0.0f) {
			scrollRect.scale = Mathf.Clamp(Mathf.Min(scrollRect.viewport.rect.size.x, scrollRect.viewport.rect.size.y) / 1200.0f, scrollRect.minimumScale, scrollRect.maximumScale);
		} else {
			scrollRect.scale = Mathf.Clamp(progress.LevelSelectScale, scrollRect.minimumScale, scrollRect.maximumScale);
		}
		scrollRect.SyncScale();

		foreach (var icon in icons) {
			if (icon.index == lastPlayed) {
				// Moves the container by the offset between its origin and the icon in scroll-rect
				// space, bringing the last played icon to the scroll rect's origin; the clamps
				// that follow keep the view inside the content.
				container.anchoredPosition = (Vector2)scrollRect.transform.InverseTransformPoint(container.position) - (Vector2)scrollRect.transform.InverseTransformPoint(icon.transform.position);

				//KLUDGE: NormalizedPosition should be clamped to 0.0 and 1.0
				scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
				scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
			}
			// For the just-completed level, the view is centred on the box holding the icon and
			// every active icon its outgoing lines lead to.
			if (icon.index == justCompleted) {
				StartCoroutine(Scale(icon.completed.transform, Vector3.zero, Vector3.one, completeAnimationDuration, completeAnimationDelay, Ease.OutBounce));
				StartCoroutine(Scale(icon.completedText.transform, Vector3.zero, Vector3.one, completeAnimationDuration, completeAnimationDelay, Ease.OutBounce));

				Vector3 min = icon.transform.position;
				Vector3 max = icon.transform.position;

				foreach (var line in lines) {
					if (line.from == icon && line.to.gameObject.activeSelf) {
						min = Vector3.Min(min, line.to.transform.position);
						max = Vector3.Max(max, line.to.transform.position);
					}
				}

				Vector3 delta = max - min;

				// s measures that box against half the screen. For example, a 1200-wide box on a
				// 1920-wide screen gives 1200/960 = 1.25, so the scale is divided by 1.25 to zoom
				// out.
				float x = delta.x / (Screen.width * 0.5f);
				float y = delta.y / (Screen.height * 0.5f);
				float s = Mathf.Max(x, y);

				Vector3 point = (max + min) / 2.0f;
				container.anchoredPosition = (Vector2)scrollRect.transform.InverseTransformPoint(container.position) - (Vector2)scrollRect.transform.InverseTransformPoint(point);

				if (s > 1.0f) {
					// The captured offset is taken off at the old scale and added back at the new
					// one, which shifts the container by the offset times the change in scale.
					Vector2 anchoredPosition = container.anchoredPosition;
					container.anchoredPosition -= anchoredPosition * scrollRect.scale;
					scrollRect.scale = Mathf.Clamp(scrollRect.scale / s, scrollRect.minimumScale, scrollRect.maximumScale);
					scrollRect.SyncScale();
					container.anchoredPosition += anchoredPosition * scrollRect.scale;
				}

				scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
				scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
			}
		}

		foreach (var line in lines) {
			line.SetColor();

			var fromMetadata = levels.Metadata[line.from.index];
			var toMetadata = levels.Metadata[line.to.index];
			// Lines that cross packs fade at an end whose pack has no visible level; the right end
			// also fades when the destination pack is a bonus pack.
			if (fromMetadata.pack != toMetadata.pack) {
				var toPack = levels.Packs[toMetadata.pack];
				line.FadeLeft = !hasLevelForLevelPack[fromMetadata.pack];
				line.FadeRight = (toPack.bonus && fromMetadata.pack != toMetadata.pack) || !hasLevelForLevelPack[toMetadata.pack];
			}

			if (!line.from.gameObject.activeSelf) {
				//the line is hidden while the level it starts from isn't visible
				line.gameObject.SetActive(false);
			}

			// A line is drawn dashed until the level it starts from meets the target's gate:
			// secondary completion for Secondary gates, primary completion otherwise.
			if (line.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Secondary) {
				line.Dashed = !progress.IsSecondaryCompleted(line.from.index);
			} else {
				line.Dashed = !progress.IsCompleted(line.from.index);
			}

			if (line.from.index == justCompleted) {
				// With every level unlocked there is nothing to reveal, so the unlock animation is
				// skipped.
				bool skipUnlockAnimation = progress.UnlockAllLevels;
				// Only lines whose gate kind matches how the level was exited animate: a secondary
				// exit animates Secondary-gated lines, and any other exit animates only the rest.
				if ((justCompletedType == DoorExitType.Secondary) != (line.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Secondary)) {
					continue;
				}
				// For an Or gate, another completed source already leading to the same target
				// means the target was unlocked before, so its unlock is not replayed.
				if (line.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Or) {
					foreach (var innerLine in lines) {
						if (innerLine == line) {
							continue;
						}

						if (innerLine.from.state == LevelIconState.Completed && innerLine.to == line.to) {
							skipUnlockAnimation = true;
							break;
						}
					}
				}
				if (!skipUnlockAnimation && IsUnlocked(line.to)) {
					StartCoroutine(Scale(line.transform, new Vector3(0.0f, 1.0f, 1.0f), Vector3.one, lineAnimationDuration, lineAnimationDelay, Ease.InCubic));
					if (toMetadata.pack == fromMetadata.pack) {
						// The target is forced back to Locked and synced so the lock graphic
						// shows, then the lock shrinks away and the unlocked label grows in its
						// place.
						line.to.state = LevelIconState.Locked;
						line.to.SyncState();
						StartCoroutine(Scale(line.to.locked.transform, Vector3.one, Vector3.zero, unlockAnimationDuration, unlockAnimationDelay, Ease.InCubic));

						//animate first level
						if (line.from.index == levels.First) {
							StartCoroutine(Pulse(line.to.animator, pulseAnimationDelay));
						}

						StartCoroutine(Scale(line.to.unlockedText.transform, Vector3.zero, Vector3.one, showUnlockedLabelAnimationDuration, showUnlockedLabelAnimationDelay, Ease.OutCubic));
						StartCoroutine(Scale(line.to.unlockedBackground.transform, Vector3.zero, Vector3.one, showUnlockedLabelAnimationDuration, showUnlockedLabelAnimationDelay, Ease.OutCubic));
					} else {
						//unlock new pack
						playedNewPackUnlockAnimation = true;

						// Reveals the new pack breadth-first from its entry icon: each element is
						// deactivated, and FadeIn reactivates it after its delay. Each ring adds
						// 0.2s, and icons trail their lines by 0.1s.
						float delay = unlockAnimationDelay;
						var fadeInDurationDelay = delay;
						List<LevelIcon> iconsToLookForLines = new List<LevelIcon>();
						iconsToLookForLines.Add(line.to);
						line.to.gameObject.SetActive(false);
						StartCoroutine(FadeIn(line.to.transform, fadeInDuration, delay));
						delay += fadeInDelayIncrement;

						//find the lines that we're revealing
						//bonus levels aren't always revealed
						for (int count = 0; count < 100; ++count) {
							var foundLine = false;
							var nextIconsToLookFor = new List<LevelIcon>();
							foreach (var icon in iconsToLookForLines) {
								foreach (var innerLine in lines) {
									if (innerLine.from == icon) {
										if (innerLine.gameObject.activeSelf) {
											var innerFromMetadata = levels.Metadata[innerLine.from.index];
											var innerToMetadata = levels.Metadata[innerLine.to.index];
											// Outgoing lines are faded in, but only lines within
											// the same pack lead the search on, so a bonus pack
											// hanging off this one is not revealed.
											if (innerFromMetadata.pack == innerToMetadata.pack || icon != innerLine.to) {
												innerLine.gameObject.SetActive(false);
												StartCoroutine(FadeIn(innerLine.transform, fadeInDuration, delay));

												//don't keep going if its a bonus level
												if (innerFromMetadata.pack == innerToMetadata.pack) {
													var nextIcon = innerLine.from == icon ? innerLine.to : innerLine.from;
													// An icon already deactivated has been reached, so
													// the active check keeps it from being queued twice;
													// the 100-round cap bounds the search.
													if (nextIcon.gameObject.activeSelf) {
														foundLine = true;
														nextIconsToLookFor.Add(nextIcon);
														nextIcon.gameObject.SetActive(false);
														StartCoroutine(FadeIn(nextIcon.transform, fadeInDuration, delay + fadeInDelayIncrement));
													}
												}
											}
										}
									}
								}
							}
							iconsToLookForLines = nextIconsToLookFor;
							delay += 0.2f;
							if (!foundLine) {
								break;
							}
						}

						// The total spread of the reveal, which is used as the fade length for the
						// pack name.
						float duration = delay - fadeInDurationDelay;

						//show the pack line (bonus packs won't have one because they hang off instead of connecting)
						foreach (var packName in packs) {
							if (packName.index == toMetadata.pack) {
								packName.gameObject.SetActive(false);
								StartCoroutine(FadeIn(packName.transform, duration, fadeInDurationDelay));
							}
						}

						showingPackUnlockAnimation = true;
						// The flag clears after the reveal's start delay plus its spread, counted
						// from the end of the transition.
						StartCoroutine(ClearShowingPackUnlockAnimation(duration + fadeInDurationDelay));
					}
				}
			}
		}

		UpdateStarColours();

		if (playedNewPackUnlockAnimation) {
			StartCoroutine(PlayUnlockedNewPackSound());
		}
	}

	private IEnumerator Scale (Transform transform, Vector3 startValue, Vector3 endValue, float duration, float delay, Ease ease) {
		// The start scale is applied at once so the element sits at it during the transition; the
		// DOTween delay counts from when the wait ends.
		transform.localScale = startValue;
		while (controller.Transitioning) {
			yield return null;
		}
		transform.gameObject.SetActive(true);
		transform.DOScale(endValue, duration).SetEase(ease).SetDelay(delay);
	}

	private IEnumerator FadeIn (Transform transform, float duration, float delay) {
		while (controller.Transitioning) {
			yield return null;
		}
		yield return new WaitForSeconds(delay);
		transform.gameObject.SetActive(true);
		foreach (var graphic in transform.GetComponentsInChildren<Graphic>()) {
			// A zero-length crossfade snaps each Graphic to transparent before the real fade to
			// full alpha.
			graphic.CrossFadeAlpha(0.0f, 0.0f, false);
			graphic.CrossFadeAlpha(1.0f, duration, false);
		}
	}

	private IEnumerator FadeOut (Transform transform, float duration, float delay) {
		while (controller.Transitioning) {
			yield return null;
		}
		yield return new WaitForSeconds(delay);
		// Forces each Graphic to full alpha, then tweens only its alpha to zero with an OutCubic
		// ease.
		transform.gameObject.SetActive(true);
		foreach (var graphic in transform.GetComponentsInChildren<Graphic>()) {
			Color color = graphic.color;
			Color endValue = graphic.color;
			endValue.a = 0.0f;
			color.a = 1.0f;
			graphic.color = color;
			graphic.DOColor(endValue, duration).SetEase(Ease.OutCubic);
		}
	}

	private IEnumerator ClearShowingPackUnlockAnimation (float delay) {
		while (controller.Transitioning) {
			yield return null;
		}
		yield return new WaitForSeconds(delay);
		showingPackUnlockAnimation = false;
	}

	private IEnumerator PlayUnlockedNewPackSound () {
		while (controller.Transitioning) {
			yield return null;
		}
		sounds.Play(sounds.levelselect_unlocked_new_pack, audio);
	}

	private IEnumerator Pulse (Animator animator, float delay) {
		// Turned off at once so the pulse visibly restarts after the delay.
		animator.SetBool("Pulse", false);
		while (controller.Transitioning) {
			yield return null;
		}
		yield return new WaitForSeconds(delay);
		animator.SetBool("Pulse", true);
	}

	/// <summary>
	/// Every listener added here is removed in OnDisable; the icon list is the one collected in
	/// Awake.
	/// </summary>
	private void OnEnable () {
		clearProgressButton.onClick.AddListener(ClearProgress);
		rateTheGameButton.onClick.AddListener(OpenOrCloseRateTheGamePopup);
		rateTheGamePopup.onYesOrNoClick.AddListener(HideRateButtonForever);

		ui.openMenu.onClick.AddListener(OpenMenu);
		ui.closeMenu.onClick.AddListener(CloseMenu);

		scrollRect.onEndZoom.AddListener(OnScrollRectEndZoom);

		foreach (var icon in icons) {
			icon.onPointerUp.AddListener(OnIconPointerUp);
		}
	}

	private void OnDisable () {
		clearProgressButton.onClick.RemoveListener(ClearProgress);
		rateTheGameButton.onClick.RemoveListener(OpenOrCloseRateTheGamePopup);
		rateTheGamePopup.onYesOrNoClick.RemoveListener(HideRateButtonForever);

		ui.openMenu.onClick.RemoveListener(OpenMenu);
		ui.closeMenu.onClick.RemoveListener(CloseMenu);

		// progress is only assigned in Start and may be unset or destroyed here; Unity's object
		// truth test covers both cases.
		if (progress) {
			progress.onChange.RemoveListener(OnProgressChange);
		}

		scrollRect.onEndZoom.RemoveListener(OnScrollRectEndZoom);

		foreach (var icon in icons) {
			icon.onPointerUp.RemoveListener(OnIconPointerUp);
		}
	}

	private void OnScrollRectEndZoom (float scale) {
		// Saves only when the zoom really changed, which avoids a write for float noise.
		if (!Mathf.Approximately(progress.LevelSelectScale, scale)) {
			progress.LevelSelectScale = scale;
			progress.Save();
		}
	}

	public void CenterOnPack (int pack) {
		Vector2 min = new Vector2();
		Vector2 max = new Vector2();

		bool first = true;

		foreach (var icon in icons) {
			// Skips icons whose index falls outside the metadata, and inactive or disabled icons.
			if (icon.index >= 0 && icon.index < levels.Metadata.Count && icon.isActiveAndEnabled) {
				var metadata = levels.Metadata[icon.index];
				if (metadata.pack == pack) {
					RectTransform rectTransform = icon.GetComponent<RectTransform>();
					Rect rect = rectTransform.rect;
					Vector2 position = rectTransform.localPosition;
					Vector2 scale = rectTransform.localScale;
					Vector2 newMin = position + Vector2.Scale(rect.min, scale);
					Vector2 newMax = position + Vector2.Scale(rect.max, scale);
					if (first) {
						first = false;
						min = newMin;
						max = newMax;
					} else {
						min = Vector2.Min(min, newMin);
						max = Vector2.Max(max, newMax);
					}
				}
			}
		}

		if (first) {
			//pack wasn't found
			return;
		}

		min -= centerOnPackPadding;
		max += centerOnPackPadding;

		Vector2 delta = max - min;
		// Fits the padded pack box on both axes and aims at its centre scaled by the zoom. For
		// example, a box (0,0)..(800,400) in a 1600x600 viewport gives zoom min(2, 1.5) = 1.5 and
		// a target of (-600,-300).
		float zoom = Mathf.Min(scrollRect.viewport.rect.width / delta.x, scrollRect.viewport.rect.height / delta.y);
		scrollRect.ZoomTo(zoom * -(max + min) / 2.0f, zoom, 1.0f);
	}

	private void Update () {
		// Cancel works only while the buttons accept input: on Android it quits the app, and
		// elsewhere it opens the menu.
		if (ui.buttons.interactable && Input.GetButtonDown("Cancel")) {
			if (Application.platform == RuntimePlatform.Android) {
				Application.Quit();
			} else {
				OpenMenu();
			}
		}

		// Run every frame so the zoom limits follow viewport size changes.
		UpdateMaximumScale();
		UpdateMinimumScale();
	}

	private void UpdateMaximumScale () {
		if (minimumPackHeight != float.PositiveInfinity) {
			// At maximum zoom the shortest pack plus top and bottom padding fills the viewport
			// height. For example, a viewport 900 high, a pack 250 high and padding 25 give
			// 900/300 = 3.
			float maximumScale = scrollRect.viewport.rect.size.y / (minimumPackHeight + autoSize.padding.y * 2.0f);

			if (scrollRect.maximumScale != maximumScale) {
				scrollRect.maximumScale = scrollRect.viewport.rect.size.y / (minimumPackHeight + autoSize.padding.y * 2.0f);

				if (scrollRect.scale > scrollRect.maximumScale) {
					scrollRect.scale = scrollRect.maximumScale;
					scrollRect.SyncScale();
				}
			}
		}
	}

	/// <summary>
	/// Uses the same formula as Setup's initial minimum scale.
	/// </summary>
	private void UpdateMinimumScale () {
		float minimumScale = Mathf.Min(
			scrollRect.viewport.rect.size.x / scrollRect.content.rect.size.x,
			scrollRect.viewport.rect.size.y / scrollRect.content.rect.size.y,
			scrollRect.maximumScale
		);

		if (scrollRect.minimumScale != minimumScale) {
			// Scales the current zoom by the same ratio as the limit. For example, a minimum
			// falling from 0.5 to 0.4 takes a scale of 0.6 to 0.48.
			scrollRect.scale *= minimumScale / scrollRect.minimumScale;

			scrollRect.minimumScale = minimumScale;
			scrollRect.SyncScale();
		}
	}

	private void OnProgressChange () {
		// Mirrors Setup's state pass without animations; unlike Setup, it can also show hidden
		// icons and packs again.
		bool[] hasLevelForLevelPack = new bool[levels.Packs.Count];

		foreach (var icon in icons) {
			// Resets the child scales that Setup's tweens animate, so interrupted animations don't
			// leave parts shrunk; AutoShowStarBorders then reapplies the 0.8 border scale.
			icon.locked.transform.localScale = Vector3.one;
			icon.completed.transform.localScale = Vector3.one;
			icon.unlockedBackground.transform.localScale = Vector3.one;
			icon.unlockedText.transform.localScale = Vector3.one;
			icon.completedText.transform.localScale = Vector3.one;

			if (progress.IsCompleted(icon.index) || progress.IsSecondaryCompleted(icon.index)) {
				icon.state = LevelIconState.Completed;
			} else {
				icon.state = IsUnlocked(icon) ? LevelIconState.Unlocked : LevelIconState.Locked;
			}

			if (icon.state != LevelIconState.Locked) {
				var metadata = levels.Metadata[icon.index];
				hasLevelForLevelPack[metadata.pack] = true;
			}

			AutoShowStarBorders(icon);

			Animator animator = icon.animator;
			bool interactable = icon.state != LevelIconState.Locked;
			icon.button.enabled = interactable;
			animator.enabled = interactable;

			icon.SyncState();
		}

		foreach (var icon in icons) {
			var metadata = levels.Metadata[icon.index];
			icon.gameObject.SetActive(hasLevelForLevelPack[metadata.pack]);
		}

		foreach (var packName in packs) {
			packName.gameObject.SetActive(hasLevelForLevelPack[packName.index]);
		}

		foreach (var line in lines) {
			if (line.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Secondary) {
				line.Dashed = !progress.IsSecondaryCompleted(line.from.index);
			} else {
				line.Dashed = !progress.IsCompleted(line.from.index);
			}

			var fromMetadata = levels.Metadata[line.from.index];
			var fromPack = levels.Packs[fromMetadata.pack];
			var toMetadata = levels.Metadata[line.to.index];
			var toPack = levels.Packs[toMetadata.pack];

			//NOTE: appear backwards because unlocks (where the arrow heads are) are not symmetrical
			line.SetColor();
			// Here the fades follow the visibility of the icons at each end, rather than the pack
			// flags that Setup uses.
			line.FadeLeft = !line.from.gameObject.activeSelf;
			line.FadeRight = (toPack.bonus && fromMetadata.pack != toMetadata.pack) || !line.to.gameObject.activeSelf;

			line.gameObject.SetActive(line.from.gameObject.activeSelf);
		}

		foreach (var line in lines) {
			// Every line resets its target's pulse, so only an unlocked target reached from the
			// first level pulses.
			line.to.animator.SetBool("Pulse", line.from.index == levels.First && line.to.state == LevelIconState.Unlocked);
		}

		// Resizes the container because the set of visible icons may have changed.
		AutoSizeRectTransform autoSize = container.GetComponent<AutoSizeRectTransform>();
		autoSize.AutoSizeContainer();

		UpdateStarColours();
	}

	private void UpdateStarColours () {
		// Each completed icon gets the yellow star controller, and it switches to white when
		// exactly one of its exits is done and it feeds a Secondary-gated line.
		foreach (var icon in icons) {
			bool completed = progress.IsCompleted(icon.index);
			bool secondaryCompleted = progress.IsSecondaryCompleted(icon.index);

			if (!completed && !secondaryCompleted) {
				continue;
			}

			if (icon.animator.runtimeAnimatorController != icon.yellowStarAnimatorController) {
				icon.animator.runtimeAnimatorController = icon.yellowStarAnimatorController;
			}

			if (completed == secondaryCompleted) {
				continue;
			}

			foreach (var line in lines) {
				if (line.from == icon && line.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Secondary) {
					icon.animator.runtimeAnimatorController = icon.whiteStarAnimatorController;
					break;
				}
			}
		}

		// The end-game stages are checked from most to least advanced; the first that matches
		// applies its white stars and returns, so later stages override earlier ones.
		if (progress.HasCompletedFinalLevelWithFourMonoliths()) {
			return;
		}

		if (progress.HasUnlockedFinalLevelFourMonoliths()) {
			foreach (var icon in icons) {
				if (icon.index == levels.Final) {
					icon.animator.runtimeAnimatorController = icon.whiteStarAnimatorController;
				}
			}
			return;
		}

		if (progress.HasCompletedFinalLevelWithTwoMonoliths()) {
			foreach (var icon in icons) {
				if (levels.SecondStageSecretSolutionLevelIndices.Contains(icon.index) && !progress.IsSecretCompleted(icon.index)) {
					icon.animator.runtimeAnimatorController = icon.whiteStarAnimatorController;
				}
			}
			return;
		}

		if (progress.HasUnlockedFinalLevelTwoMonoliths()) {
			foreach (var icon in icons) {
				if (icon.index == levels.Final) {
					icon.animator.runtimeAnimatorController = icon.whiteStarAnimatorController;
				}
			}

			return;
		}

		if (progress.IsEveryLevelCompletedOrSecondaryCompleted()) {
			foreach (var icon in icons) {
				if (levels.FirstStageSecretSolutionLevelIndices.Contains(icon.index) && !progress.IsSecretCompleted(icon.index)) {
					icon.animator.runtimeAnimatorController = icon.whiteStarAnimatorController;
				}
			}
			return;
		}
	}

	private void AutoShowStarBorders (LevelIcon icon) {
		// The first border shows for a secret completion or for the final level done with two
		// monoliths; the second shows only for the final level done with four.
		bool shouldShowFirstBorder = progress.IsSecretCompleted(icon.index) || (icon.index == levels.Final && progress.HasCompletedFinalLevelWithTwoMonoliths());
		bool shouldShowSecondBorder = icon.index == levels.Final && progress.HasCompletedFinalLevelWithFourMonoliths();

		//set before scaling, because SetActive(true) resets a RectTransform to its original size
		icon.completedFirstBorder.SetActive(shouldShowFirstBorder);
		icon.completedSecondBorder.SetActive(shouldShowSecondBorder);

		// With the second border showing, the completed graphic shrinks to 80%.
		icon.completed.transform.localScale = !shouldShowSecondBorder ? Vector3.one : new Vector3(0.8f, 0.8f, 1.0f);
	}

	private void ClearProgress () {
		progress.Clear();
		controller.ShowTitleScreen();
	}

	private void OpenOrCloseRateTheGamePopup () {
		rateTheGameButton.animator.SetBool("Pulsing", false);
		if (rateTheGamePopup.IsOpen) {
			rateTheGamePopup.Close();
		} else {
			rateTheGamePopup.Open();
		}
	}

	private void HideRateButtonForever () {
		progress.HideRateTheGameButton();
		progress.Save();
		// Raycasts and clicks are turned off at once, so the button can't be pressed while it
		// fades.
		rateTheGameButton.image.CrossFadeAlpha(0.0f, rateTheGamePopup.fadeOutDuration, true);
		rateTheGameButton.image.raycastTarget = false;
		rateTheGameButton.interactable = false;
	}

	private IEnumerator CloseRateTheGamePopupOnPointerDown () {
		// Polls each frame and closes the open popup on a left press that lands on neither the
		// rate button nor the popup.
		while (enabled) {
			//note that a pointer event was from another game object is difficult to detect
			if (rateTheGamePopup.IsOpen && Input.GetMouseButtonDown(0) && !IsOverGameObject(rateTheGameButton.gameObject, Input.mousePosition) && !IsOverGameObject(rateTheGamePopup.gameObject, Input.mousePosition)) {
				rateTheGamePopup.Close();
			}
			yield return null;
		}
	}

	/// <summary>
	/// True only when the target object itself is among the UI raycast hits; a hit on one of its
	/// children doesn't count.
	/// </summary>
	private static bool IsOverGameObject (GameObject targetGameObject, Vector2 position) {
		EventSystem eventSystem = EventSystem.current;
		PointerEventData pointerEventData = new PointerEventData(eventSystem);
		List<RaycastResult> results = new List<RaycastResult>();

		pointerEventData.position = position;

		eventSystem.RaycastAll(pointerEventData, results);

		foreach (var result in results) {
			if (result.gameObject == targetGameObject) {
				return true;
			}
		}

		return false;
	}

	private bool IsUnlocked (LevelIcon icon) {
		// The unlock-all setting overrides every gate, and a gate kind not handled below counts as
		// unlocked.
		if (progress.UnlockAllLevels) {
			return true;
		}

		switch (icon.prerequisites) {
			case LevelUnlockPrerequisiteLogicGate.And:
				return IsUnlockedAnd(icon.index);

			case LevelUnlockPrerequisiteLogicGate.Or:
				return IsUnlockedOr(icon.index);

			case LevelUnlockPrerequisiteLogicGate.Secondary:
				return IsUnlockedSecondary(icon.index);

			default:
				return true;
		}
	}

	/// <summary>
	/// Unlocked only if every connection into this level starts at a primary-completed level; with
	/// no incoming connection it is unlocked.
	/// </summary>
	private bool IsUnlockedAnd (int index) {
		bool unlocked = true;
		foreach (var connection in levels.Connections) {
			if (connection.to == index && !progress.IsCompleted(connection.from)) {
				unlocked = false;
				break;
			}
		}
		return unlocked;
	}

	/// <summary>
	/// Unlocked as soon as any incoming source is primary-completed; it stays locked when there are
	/// incoming connections but none are done.
	/// </summary>
	private bool IsUnlockedOr (int index) {
		var unlocked = true;
		foreach (var connection in levels.Connections) {
			if (connection.to == index) {
				if (progress.IsCompleted(connection.from)) {
					return true;
				}
				unlocked = false;
			}
		}
		//NOTE: returns true if nothing is connected to level
		return unlocked;
	}

	/// <summary>
	/// Same as the Or check, but it tests secondary completion of each source.
	/// </summary>
	private bool IsUnlockedSecondary (int index) {
		var unlocked = true;
		foreach (var connection in levels.Connections) {
			if (connection.to == index) {
				if (progress.IsSecondaryCompleted(connection.from)) {
					return true;
				}
				unlocked = false;
			}
		}
		//NOTE: returns true if nothing is connected to level
		return unlocked;
	}

	public void PlayLevel (int level) {
		// Input is disabled before the controller starts the level, so no further taps or scrolls
		// register.
		SetInteractable(false);
		controller.PlayLevel(level);
		sounds.Play(sounds.levelselect_open_level, audio);
	}

	#region Menu

	public void OpenMenu () {
		SetInteractable(false);
		// If a scene transition is running, the menu opens only once it ends; input is disabled
		// either way.
		if (controller.Transitioning) {
			StartCoroutine(OpenMenuAfterTransition());
		} else {
			StartCoroutine(OpenMenuTransition());
		}
		sounds.Play(sounds.menu_open, audio);
	}

	private IEnumerator OpenMenuAfterTransition () {
		while (controller.Transitioning) {
			yield return null;
		}
		StartCoroutine(OpenMenuTransition());
	}

	private IEnumerator OpenMenuTransition () {
		ui.menu.gameObject.SetActive(true);
		ui.menuButtons.gameObject.SetActive(true);

		float time = 0f;

		// The transition runs for 0.5s on unscaled time: in the first half the buttons fade out
		// with a cubic ease, and in the second the menu fades in. At 0.125s, t = 0.25 and the
		// buttons are at 1 - Out(0.5).
		while (time < 0.5f) {
			time += Time.unscaledDeltaTime;

			float t = time / 0.5f;
			if (t < 0.5f) {
				//buttons fade out
				float alpha = 1.0f - Easing.Cubic.Out(t / 0.5f);
				group.alpha = alpha;
				ui.buttons.alpha = alpha;
				//menu is invisible
				alpha = 0.0f;
				ui.menuButtons.alpha = alpha;
				ui.menu.alpha = alpha;
			} else {
				//buttons are invisible
				float alpha = 0.0f;
				group.alpha = alpha;
				ui.buttons.alpha = alpha;
				//menu fades in
				alpha = Easing.Cubic.Out((t - 0.5f) / 0.5f);
				ui.menuButtons.alpha = alpha;
				ui.menu.alpha = alpha;
			}

			yield return null;
		}

		ui.menuButtons.alpha = 1.0f;
		ui.menu.alpha = 1.0f;
		// The menu becomes interactable only after the fade completes.
		ui.menuButtons.interactable = true;
		ui.menu.interactable = true;
		EventSystem.current.SetSelectedGameObject(ui.closeMenu.gameObject);
		EventSystem.current.SetSelectedGameObject(null);
	}

	public void CloseMenu () {
		ui.menu.interactable = false;
		ui.menuButtons.interactable = false;
		StartCoroutine(CloseMenuTransition());
		sounds.Play(sounds.menu_close, audio);
	}

	private IEnumerator CloseMenuTransition () {
		float time = 0f;

		// Mirrors the open transition: the menu fades out over the first 0.25s, then the normal
		// buttons fade back in.
		while (time < 0.5f) {
			time += Time.unscaledDeltaTime;

			float t = time / 0.5f;
			if (t < 0.5f) {
				//normal buttons are invisible
				float alpha = 0.0f;
				group.alpha = alpha;
				ui.buttons.alpha = alpha;
				//menu fades out
				alpha = 1.0f - Easing.Cubic.Out(t / 0.5f);
				ui.menuButtons.alpha = alpha;
				ui.menu.alpha = alpha;
			} else {
				//normal buttons fade in
				float alpha = Easing.Cubic.Out((t - 0.5f) / 0.5f);
				group.alpha = alpha;
				ui.buttons.alpha = alpha;
				//menu is invisible
				alpha = 0.0f;
				ui.menuButtons.alpha = alpha;
				ui.menu.alpha = alpha;
			}

			yield return null;
		}

		ui.menu.gameObject.SetActive(false);
		ui.menuButtons.gameObject.SetActive(false);
		group.alpha = 1.0f;
		ui.buttons.alpha = 1.0f;
		// Input returns only when the transition has finished.
		SetInteractable(true);
		EventSystem.current.SetSelectedGameObject(ui.openMenu.gameObject);
		EventSystem.current.SetSelectedGameObject(null);
	}

	public LevelIcon GetIcon(int index) {
		// Unlike the icons array, this search includes inactive icons, returning the first with
		// the index or null.
		LevelIcon[] icons = GetComponentsInChildren<LevelIcon>(true);
		foreach (var icon in icons) {
			if (icon.index == index) {
				return icon;
			}
		}
		return null;
	}

	public void SetInteractable (bool interactable) {
		scrollRect.enabled = interactable;
		// Stops any scroll momentum so the map doesn't drift while input is off.
		scrollRect.StopMovement();
		group.interactable = interactable;
		ui.buttons.interactable = interactable;
	}

	#endregion

	private void OnIconPointerUp(int index)
	{
		// A release that ends a drag of the map doesn't open the level.
		if (!scrollRect.IsDragging())
		{
			PlayLevel(index);
		}
	}
}
