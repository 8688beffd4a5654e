/*
 * Drives an offer badge that slides in when the subclass reports an active offer and slides back
 * out when hidden. Injection stores the timer, screen system and screen data, then lets the
 * subclass pull its model through TakeModelData. Awake subscribes to per-second ticks and button
 * clicks. Start puts the badge at the top-right screen x and shows it if the offer is active. Show
 * and Hide are guarded by the showed flag, so repeated calls do nothing, and clicks reach
 * ProcessClick only while the badge is shown. While the offer stays active, the glow images pulse
 * in turn through a tween loop that schedules itself.
 */
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyBonus;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
	public abstract class BaseOfferController : MonoBehaviour
	{
		[SerializeField] private float glowsSpeedAnimation = 1f;
		[SerializeField] private float glowsMinScale = 0.4f;
		[SerializeField] private float glowsMaxScale = 0.9f;
		[SerializeField] private float glowsFrequency = 1f;
		[SerializeField] private float glowsMaxAlpha = .5f;
		[SerializeField] private Button button;
		[FormerlySerializedAs("time")] [SerializeField] private Text text;
		[SerializeField] private List<Image> glows;
		
		// public:
		public RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
		
		// protected:
		protected abstract bool IsOfferActive { get; }
		protected string Text
		{
			get
			{
				return text.text;
			}
			set
			{
				text.text = value;
			}
		}
		protected ScreenSystem screenSystem;
		
		protected abstract void ProcessClick();
		// private:
		private int glowIndexCircle;
		private GlobalDiscreteTimer timer;
		private IScreenData screenData;
		private bool showed;
		private bool loop;
		private RectTransform rectTransform;
		
		/// <summary>
		/// Subclass Awake overrides subscribe to the processor that TakeModelData assigns here, so
		/// this injection has to run before them.
		/// </summary>
		[Inject]
		private void Inject(IGamingManager game, GlobalDiscreteTimer globalDiscreteTimer, ScreenSystem screenSystem, IScreenData screenData)
		{
			this.timer = globalDiscreteTimer;
			this.screenSystem = screenSystem;
			this.screenData = screenData;
			
			TakeModelData(game);
		}
		
		protected virtual void Awake()
		{
			timer.OnSecondPassed.Subscribe(OnTimerTick).AddTo(this);
			button.OnClickAsObservable().Subscribe(_ => OnClickButton()).AddTo(this);
		}

		private void Start()
		{
			// Deactivates the badge up front when no offer is active, so it stays hidden until a
			// subclass calls Show.
			gameObject.SetActive(IsOfferActive);
			// Keeps the current y and moves x to the top-right screen x; Show then tweens the
			// anchored x to 0, which produces the slide-in.
			RectTransform.position = new Vector2(PositioningUtils.GetTopRightPosition(screenData.ScreenScale).x ,RectTransform.position.y);
			if (IsOfferActive)
			{
				Show();
			}
		}

		/// <summary>
		/// Cancels the glow tweens so none keeps running on images of a destroyed badge.
		/// </summary>
		private void OnDestroy()
		{
			foreach (Image o in glows)
			{
				LeanTween.cancel(o.gameObject);
			}
		}
		
		protected virtual void TakeModelData(IGamingManager game) {}

		/// <summary>
		/// The loop flag starts the glow loop at most once per object; after that the loop keeps
		/// itself going through delayedCall, and later Show calls do not restart it.
		/// </summary>
		protected void Show()
		{
			if (showed)
				return;
			
			showed = true;
			gameObject.SetActive(true);
			LeanTween.moveAnchoredX(RectTransform, 0, 0.3f).setEaseOutBack();
			if (!loop)
			{
				GlowAnimationLoop();
				loop = true;
			}
		}
		/// <summary>
		/// The object is deactivated only when the slide-out tween completes, so the badge stays
		/// visible while it moves away.
		/// </summary>
		protected void Hide()
		{
			if (!showed)
				return;
			
			showed = false;
			LeanTween.moveX(gameObject, PositioningUtils.GetTopRightPosition(screenData.ScreenScale).x, 0.3f).setEaseOutBack().setOnComplete(() =>
			{
				gameObject.SetActive(false);
			});
		}

		private void OnClickButton()
		{
			if (showed) 
				ProcessClick();
		}

		protected virtual void OnTimerTick(Null @null)
		{
		}
		
		/// <summary>
		/// Each call sets one glow to max scale and zero alpha, then tweens it toward glowsMaxAlpha
		/// and glowsMinScale over 3 × glowsSpeedAnimation seconds. It then advances the index
		/// modulo the glow count; with four glows the order is 0, 1, 2, 3, 0. The next call is
		/// scheduled after glowsFrequency × glowsSpeedAnimation seconds, and only while the offer
		/// is active.
		/// </summary>
		private void GlowAnimationLoop()
		{ 
			if (glows[glowIndexCircle] == null)
				return;
			
			glows[glowIndexCircle].transform.localScale = new Vector3(glowsMaxScale,glowsMaxScale,1);
			glows[glowIndexCircle].color = new Color(1f,1f,1f,0);
			LeanTween.alphaGraphic( 
				glows[glowIndexCircle], glowsMaxAlpha, 3 * glowsSpeedAnimation);
			LeanTween.scale ( 
				glows[glowIndexCircle].gameObject, new Vector3(glowsMinScale, glowsMinScale, 1), 3 * glowsSpeedAnimation);
			
			glowIndexCircle++;
			glowIndexCircle %= glows.Count;
			
			if (IsOfferActive)
				LeanTween.delayedCall(gameObject, glowsFrequency * glowsSpeedAnimation, GlowAnimationLoop); 
		}
	}
}
