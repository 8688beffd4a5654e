/*
 * Base for spawners of ocean decoration. They emit an item whenever a countdown runs out and
 * expose a reactive origin speed. Update lowers timeToAppear and, once it reaches zero or less,
 * calls ShowBehaviour and then ResetTimer; Setup and Reset switch this on and off by enabling the
 * component. As an effect controller it reacts only to bathyscaphe speed effects that are shown in
 * game. Each new effect restarts a burst that tweens the multiplier up to 4 and back to 1, and
 * every tween step recomputes the origin speed.
 */
using System.Collections;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using UnityEngine;
using UniRx;
using Zenject;
using DrasaRa.Bathyscapher.Model.Tutorial;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
	public abstract class OceanDispencer : EffectBaseController
	{
		// public:
		private const float maxSpeed = 4f;
		private const float increaseTime = 0.5f;
		private const float decreaseTime = 3;
		private const float delay = 0.15f;
		
		public float[] zPositions;
		public bool changeOriginSpeed;

		public virtual float TutorialSpeedFactor => 1; 

		protected float timeToAppear;
		
		public abstract void HideBehaviour(OceanItemBehaviour behaviour);
		
		/// <summary>
		/// Recomputes before reading, so the value reflects the current effect power and
		/// multiplier.
		/// </summary>
		public float SpeedOriginValue 
		{ 
			get 
			{
				PrepareView();
				return speedOrigin.Value;
			} 
		}
		
		public IReadOnlyReactiveProperty<float> SpeedOrigin => speedOrigin;
		
		// protected:
		protected abstract void ShowBehaviour();
		protected abstract void ResetTimer();
		
		// private:
		private Coroutine coroutine;
		private LayerItemPresenter itemPresenter;
		private TutorialManager tutorialManager;		
		public float speedOriginMultiplier = 1;

		private float speedWithoutAdsFactor = 0.7f;	
		private float multiplier = 1;
		
		private FloatReactiveProperty speedOrigin = new FloatReactiveProperty(1);

		// functions:
		public virtual void Setup()
		{
			enabled = true;	
		}
		
		public virtual void Reset()
		{
			enabled = false;
		}

		protected virtual void Update()
		{
			timeToAppear -= Time.deltaTime;
			if (timeToAppear > 0) 
				return;
			ShowBehaviour();
			ResetTimer();
		}
		
		[Inject]
		private void Inject(TutorialManager tutorialManager)
		{
			this.tutorialManager = tutorialManager;
		}
		
		protected override EffectModule GetModule(EffectProcessor processor)
		{
			return processor.BathyscapheEffects;
		}
		
		protected override bool IsValidEffect(Effect effect)
		{
			return effect != null && effect.ShowInGame && effect is BathyscapheSpeedEffect;
		}
		
		protected override void SetNewEffect(float pwr)
		{
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
				coroutine = null;
			}
			coroutine = StartCoroutine(StartAnimation());
		}
		
		/// <summary>
		/// The multiplier ramps from its current value to 4 over 0.5 s, then eases back to 1 over 3
		/// s. A restart in mid-burst begins from wherever the multiplier stands.
		/// </summary>
		private IEnumerator StartAnimation()
		{
			LeanTween.value(gameObject, UpdateMultiplier, multiplier, maxSpeed, increaseTime);
			yield return new WaitForSeconds(increaseTime);
			LeanTween.value(gameObject, UpdateMultiplier, maxSpeed, 1, decreaseTime).setEaseOutCirc();
		}

		/// <summary>
		/// With power about 1, the speed is 0.7, or 0.7 × TutorialSpeedFactor until the basic
		/// tutorial is done. Otherwise, a computed power of 3 with multiplier 2 and
		/// speedOriginMultiplier 1 gives min(6, 16) + 1 = 7. If NowJustAdvertising returns true,
		/// the speed is overridden with 1.
		/// </summary>
		protected override void PrepareView()
		{
			if (changeOriginSpeed)
			{
				if (Mathf.Approximately(GetActualPower(), 1))
				{
					speedOrigin.Value = 1*speedWithoutAdsFactor *(tutorialManager.State.BasicTutorialCompleted ? 1 : TutorialSpeedFactor);
				}
				else
				{
					// вычисляем силу эффекта, если находимся в состоянии 100% множителя
					// потом ограничиваем ее максимальным занчением в 16
					speedOrigin.Value = Mathf.Max(Mathf.Min(CalculateNewPower(false)*multiplier, 16)*speedOriginMultiplier + 1, 1);
					
					if (NowJustAdvertising())
					{
						speedOrigin.Value = 1;
					}
				}
			}
		}

		private void UpdateMultiplier(float value)
		{
			multiplier = value;
			PrepareView();	
		}

	}
}
