/*
 * Keeps the back scenery, front scenery and install glow at fixed vertical offsets from a
 * reference height. That height is the centre preview while the store panel is active, and the
 * separate bathyscaphe transform otherwise. Detail and bathyscaphe install animations tween an
 * extra front offset out over 0.8 s when they start and back to zero over 0.2 s when they finish.
 * The tweens only write currentFrontSceneryYAdditionalOfset; Update applies it each frame.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public class SceneryController : MonoBehaviour
	{
		[SerializeField] BathyscapheStorePanel storePanel;
		[SerializeField] DetailInstallAnimator detailInstallAnimator;
		[SerializeField] BathyscapheInstallAnimator bathyscapheInstallAnimator;

		[SerializeField] RectTransform backScenery;
		[SerializeField] float backSceneryYOfset;
		[SerializeField] RectTransform frontScenery;
		[SerializeField] float frontSceneryYOfset;
		[SerializeField] RectTransform installGlow;
		[SerializeField] float installGlowYOfset;

		[SerializeField] RectTransform bathyscaphe;

		[SerializeField] float frontSceneryYAdditionalOfset;
		float currentFrontSceneryYAdditionalOfset;
		RectTransform centerItem;
		/// <summary>
		/// All event subscriptions go into this one collection so OnDestroy can dispose of them
		/// together.
		/// </summary>
		CompositeDisposable subscription = new CompositeDisposable();

		private void Awake()
		{
			detailInstallAnimator.OnStartShowAnimation.Subscribe(LowerFrontScenery).AddTo(subscription);
			detailInstallAnimator.OnDetailInstallShowed.Subscribe(LiftFrontScenery).AddTo(subscription);

			bathyscapheInstallAnimator.OnStartShowInstall.Subscribe(LowerFrontScenery).AddTo(subscription);
			bathyscapheInstallAnimator.OnShowStatistic.Subscribe(LiftFrontScenery).AddTo(subscription);

			storePanel.OnNewCenterItem
					  .Subscribe(OnNewCenterItem)
					  .AddTo(subscription);
		}

		void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref subscription);
			// This stops any tween still calling back into this object.
			LeanTween.cancel(gameObject);
		}

		void OnNewCenterItem(BathyscapheStoreItem centerItem)
		{
			if (centerItem == null)
			{
				return;
			}

			this.centerItem = centerItem.BathyscapheController.RectTransform;
		}

		void LowerFrontScenery(Null @null)
		{
			// Lowering always starts from zero, not from the current offset.
			LeanTween.value(gameObject, FrontSceneryYAdditionalOfset, 0, frontSceneryYAdditionalOfset, 0.8f).setEaseOutQuart();
		}

		void LiftFrontScenery(Null @null)
		{
			// The lowering tween is cancelled first so two tweens never write the offset at once.
			LeanTween.cancel(gameObject);
			LeanTween.value(gameObject, FrontSceneryYAdditionalOfset, currentFrontSceneryYAdditionalOfset, 0, 0.2f);
		}

		void FrontSceneryYAdditionalOfset(float value)
		{
			currentFrontSceneryYAdditionalOfset = value;
		}

		void Update()
		{
			// Nothing moves until the store panel has reported a centre item.
			if (centerItem == null)
			{
				return;
			}

			float newY = storePanel.gameObject.activeSelf ? centerItem.position.y : bathyscaphe.transform.position.y;

			backScenery.position = new Vector2(backScenery.position.x, newY + backSceneryYOfset);
			frontScenery.position = new Vector2(frontScenery.position.x, newY + frontSceneryYOfset + currentFrontSceneryYAdditionalOfset) ;
			installGlow.position = new Vector2(installGlow.position.x, newY + installGlowYOfset);
		}
	}
}
