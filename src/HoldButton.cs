/*
 * Reports whether a pointer is pressed on this object and raises events on press and release.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	[System.Serializable]
	public class ButtonHeldEvent : UnityEvent { }

	private bool down;
	
	public ButtonHeldEvent onPointerDown = new ButtonHeldEvent();
	public ButtonHeldEvent onPointerUp = new ButtonHeldEvent();

	public bool Down
	{
		get
		{
			return down;
		}
	}

	void Awake()
	{
		down = false;
	}

	/// <summary>
	/// Clears the flag because a release arriving while disabled would not reach this component.
	/// </summary>
	void OnDisable()
	{
		down = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		down = true;
		onPointerDown.Invoke();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		down = false;
		onPointerUp.Invoke();
	}
}
