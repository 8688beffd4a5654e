/*
 * Shows a button that opens the progress-not-preserved screen while the save connection status is
 * anything other than Connected. Show slides the button in from the right, and Hide slides it out
 * before deactivating it. The showed flag stops either one from running twice in a row. The
 * status-change handler is registered in Awake and removed in OnDestroy.
 */
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Save;
using DrasaRa.Bathyscapher.Presentation;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
public class ProgressNotPreservedController : MonoBehaviour
{
	[SerializeField]
	private Button button = null;

	private ScreenSystem screenSystem;
	private SaveFeature saveFeature;

	private RectTransform buttonRectTransform;
	private bool showed;
	

	private SaveFeature SaveFeature => saveFeature ?? (saveFeature = BBGC.Features.GetFeature<SaveFeature>());
	public RectTransform ButtonRectTransform => buttonRectTransform ?? (buttonRectTransform = button.GetComponent<RectTransform>());
	private bool CanShow =>  SaveFeature.ConnectionStatus != SaveConnectionStatus.Connected;


	[Inject]
	private void Init(ScreenSystem system)
	{
		screenSystem = system;
	}

	private void Awake()
	{
		// This is a plain event handler, so it stays registered while the object is inactive. A
		// later status change can therefore show the button again.
		SaveFeature.OnConnectionStatusChanged += OnConnectionStatusChanged;
		button.OnClickAsObservable().Subscribe(_ => screenSystem.ShowProgressNotPreserved()).AddTo(this);
	}

	private void Start()
	{
		// With pivot x at 1 and anchored x at 0, the button's right edge sits on its anchor. Hide
		// moves the button right by its own width.
		ButtonRectTransform.anchoredPosition = new Vector2(0, ButtonRectTransform.anchoredPosition.y);
		ButtonRectTransform.pivot = new Vector2(1, ButtonRectTransform.pivot.y);

		if (CanShow)
		{
			Show();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		SaveFeature.OnConnectionStatusChanged -= OnConnectionStatusChanged;
	}

	private void Show()
	{
		if (showed)
		{
			return;
		}
		showed = true;
		gameObject.SetActive(true);
		LeanTween.moveAnchoredX(ButtonRectTransform, 0, 0.3f).setEaseOutBack();
	}

	private void Hide()
	{
		if (!showed)
		{
			return;
		}
		showed = false;
		LeanTween.moveAnchoredX(ButtonRectTransform, ButtonRectTransform.rect.width, 0.3f).setOnComplete(_ =>
		{
			// The object is deactivated only after the slide-out finishes.
			gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Every status change reads the status again, so the display follows CanShow.
	/// </summary>
	private void OnConnectionStatusChanged()
	{
		if (CanShow)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}
}
}
