/*
 * Fading prompt that asks the player to rate the game. Open activates the object and fades the
 * CanvasGroup in. Close fades it out, then deactivates the object. Both first stop any running
 * fade and start from the current alpha, so quick toggling never jumps. Yes opens the store page
 * on Android or iOS and, like No, raises onYesOrNoClick. Maybe Later only closes the popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RateTheGamePopup : MonoBehaviour
{
	public CanvasGroup group;
	public Button yes;
	public Button maybeLater;
	public Button no;
	public float fadeInDuration;
	public float fadeOutDuration;
	public string googlePlayId;
	public string iTunesId;
	public UnityEvent onYesOrNoClick;
	
	
	/// <summary>
	/// Changes as soon as Open or Close is called, not when the fade ends.
	/// </summary>
	private bool open;
	
	
	public bool IsOpen { get { return open; } }
	
	
	private void Awake()
	{
		// Starts invisible and unclickable until Open is called.
		group.alpha = 0;
		group.interactable = false;
	}
	
	private void OnEnable()
	{
		// Listeners are added on every enable and removed on disable, so repeated activation never
		// stacks duplicates.
		yes.onClick.AddListener(OnYesClick);
		maybeLater.onClick.AddListener(OnMaybeLaterClick);
		no.onClick.AddListener(OnNoClick);
	}
	
	private void OnDisable()
	{
		yes.onClick.RemoveListener(OnYesClick);
		maybeLater.onClick.RemoveListener(OnMaybeLaterClick);
		no.onClick.RemoveListener(OnNoClick);
	}
	
	
	private void OnYesClick()
	{
		// On any other platform, including the editor, no page opens, but the event still fires.
		if (Application.platform == RuntimePlatform.Android)
		{
			Application.OpenURL(string.Format("market://details?id={0}", googlePlayId));
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Application.OpenURL(string.Format("itms-apps://itunes.apple.com/app/viewContentsUserReviews?id={0}", iTunesId));
		}
		
		onYesOrNoClick.Invoke();
		Close();
	}
	
	private void OnMaybeLaterClick()
	{
		Close();
	}
	
	private void OnNoClick()
	{
		onYesOrNoClick.Invoke();
		Close();
	}
	
	
	public void Open()
	{
		gameObject.SetActive(true);
		open = true;
		
		// Coroutines started by name can only be stopped by the same name, so these strings must
		// match the method names.
		StopCoroutine("CloseTransition");
		StopCoroutine("OpenTransition");
		StartCoroutine("OpenTransition");
	}
	
	public void Close()
	{
		open = false;
		
		StopCoroutine("CloseTransition");
		StopCoroutine("OpenTransition");
		StartCoroutine("CloseTransition");
	}
	
	
	private IEnumerator OpenTransition()
	{
		// The popup becomes clickable at once, so it can be answered during the fade-in.
		group.interactable = true;
		
		
		float initialAlpha = group.alpha;
		float finalAlpha = 1;
		
		{
			float elapsed = 0;
			while (elapsed < fadeInDuration)
			{
				// Unscaled time keeps the fade running while Time.timeScale is zero.
				elapsed += Time.unscaledDeltaTime;
				float t = Easing.Cubic.Out(elapsed / fadeInDuration);
				
				group.alpha = Mathf.Lerp(initialAlpha, finalAlpha, t);
				
				yield return null;
			}
		}
		
		// Snaps to the exact target, since the last step can overshoot, and with a zero duration
		// the loop never runs.
		group.alpha = finalAlpha;
	}
	
	private IEnumerator CloseTransition()
	{
		// Input is cut before fading, so a closing popup cannot be clicked again.
		group.interactable = false;
		
		
		float initialAlpha = group.alpha;
		float finalAlpha = 0;
		
		{
			float elapsed = 0;
			while (elapsed < fadeOutDuration)
			{
				elapsed += Time.unscaledDeltaTime;
				float t = Easing.Cubic.In(elapsed / fadeOutDuration);
				
				group.alpha = Mathf.Lerp(initialAlpha, finalAlpha, t);
				
				yield return null;
			}
		}
		
		group.alpha = finalAlpha;
		
		
		gameObject.SetActive(false);
	}
	
	
	
	public static bool IsPlatformSupported()
	{
		// The editor counts as supported alongside Android and iPhone.
		return Application.isEditor || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	}
}
