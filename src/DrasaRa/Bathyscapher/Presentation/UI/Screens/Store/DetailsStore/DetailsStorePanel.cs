/*
 * Slides the details store panel up from below the screen to show it and back down to hide it, and
 * republishes the content's scroll position. Scroll changes from the ScrollRect, from
 * DetailsListController's scroll tweens and from installs all go through OnScroll. OnScroll closes
 * the store through screen when the content is pulled below closeOffset and otherwise publishes
 * the position on OnMove. Start also shrinks the panel's offsets to fit a reported top safe area.
 * screen must be set before any scroll, since OnScroll calls it.
 */
using System;
using TorroLor;
using TorroLor.Utils.View.SafeArea;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens.Store;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
	[RequireComponent(typeof(RectTransform))]
	public class DetailsStorePanel : MonoBehaviour 
	{
		[NonSerialized]
		public StoreScreen screen;

		[SerializeField] private float transitionTime = 0.15f;
		/// <summary>
		/// Content y below this (pulled down past the top by more than 100 units at the default)
		/// closes the store.
		/// </summary>
		[SerializeField] private float closeOffset = -100;
		[SerializeField] private float topSafeAreaOffset = 10;
		/// <summary>
		/// The safe-area adjustment applies only when the gap above the safe area is larger than
		/// this.
		/// </summary>
		[SerializeField] private float topSafeAreaOffsetTriggering = 30;

		[SerializeField] private ScrollRect scroll;
		[SerializeField] private DetailsListController listController;
		[SerializeField] private ScrollHeaderClipper scrollHeaderClipper;
		[SerializeField] private Image decor;

		public DetailType DetailType
		{
			get
			{
				return detailType;
			}
			set
			{
				detailType = value;
				// Forwarding the type makes the list reload.
				listController.DetailType = detailType;
			}
		}

		public IObservable<Vector2> OnMove { get { return onMove; } }
		public IObservable<ItemInstallState> OnInstallStateChanged { get { return listController.OnInstallStateChanged; } }

		private Subject<Vector2> onMove = new Subject<Vector2>();

		private CompositeDisposable subscription = new CompositeDisposable();

		private DetailType detailType;

		private RectTransform rectTransform;
		private SoundManager soundManager;

		[Zenject.Inject]
		private void Inject(SoundManager soundManager)
		{
			this.soundManager = soundManager;
		}

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();

			var pos = rectTransform.anchoredPosition;
			// Starts one panel height below its place, the same target Hide uses, so the first
			// Show slides in.
			pos.y = -rectTransform.rect.height;
			rectTransform.anchoredPosition = pos;
		}

		private void Start()
		{
			scroll.OnValueChangedAsObservable().Subscribe(OnScroll).AddTo(subscription);
			listController.OnUpdateScroll.Subscribe(OnScroll).AddTo(subscription);

			OnInstallStateChanged.Where(state => state == ItemInstallState.Installed).Subscribe(_ => 
			{
				OnScroll(scroll.normalizedPosition);
			})
			.AddTo(subscription);

			SafeAreaData data;
			// Without "game" data the area is the full screen and the scale is 0; the gap is then
			// 0, so neither division below is evaluated.
			var resolution = SafeAreaDataContainer.TryGetData("game", out data) ? data.Area : new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
			var scale = SafeAreaDataContainer.TryGetData("game", out data) ? data.ScaleFactor : 0;

			var max = rectTransform.offsetMax;
			var min = rectTransform.offsetMin;

			// Screen height 2436, safe yMax 2300 and scale 3 give a gap of 136, above 30, so the
			// top offset moves down by 136 / 3 + 10, about 55.3. The bottom lift of yMin / scale
			// also depends on the top gap.
			max.y -= UnityEngine.Screen.height - resolution.yMax > topSafeAreaOffsetTriggering ? ((UnityEngine.Screen.height - resolution.yMax )/ scale) + topSafeAreaOffset : 0;
			min.y += UnityEngine.Screen.height - resolution.yMax > topSafeAreaOffsetTriggering ? resolution.yMin / scale : 0;

			rectTransform.offsetMax = max;
			rectTransform.offsetMin = min;
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref subscription);
			onMove.OnCompleted();
		}
		

		public void Show()
		{
            soundManager.Play(TypesOfSound.OpeningDetailsStore, -1);

            gameObject.SetActive(true);
			// Cancelling stops a running Hide tween, whose completion would otherwise deactivate
			// the panel just shown.
			LeanTween.cancel(gameObject);
			LeanTween.moveAnchored(rectTransform, Vector2.zero, transitionTime).setEaseOutCubic();
			LeanTween.alphaGraphic(decor, 0, 0.2f);

			// Publishes the starting position once, so listeners do not wait for the first scroll.
			OnScroll(new Vector2(0, 0));
		}

		public void Hide()
		{
			scroll.StopMovement();

			LeanTween.cancel(gameObject);
			LeanTween.alphaGraphic(decor, 1, 0.2f);
			// The panel is deactivated only after the slide-out ends, so the motion stays visible.
			LeanTween.moveAnchored(rectTransform, new Vector2(0, -rectTransform.rect.height), transitionTime).setEaseInQuad().setOnComplete(()=>
			{
				gameObject.SetActive(false);
			});
		}

		public void OnScroll(Vector2 value)
		{
			var pos = scroll.content.anchoredPosition;
			if (pos.y < closeOffset)
			{
				screen.HideDetailsStore();
			}
			else
			{
				onMove.OnNext(pos);
			}

			scrollHeaderClipper.UpdatePosition();
		}

		private void OnDisable()
		{
			LeanTween.cancel(gameObject);
			scroll.StopMovement();
			// A normalized y of 1 is the top, so each reopening starts scrolled to the top.
			scroll.normalizedPosition = new Vector2(0, 1);
		}
	}
}
