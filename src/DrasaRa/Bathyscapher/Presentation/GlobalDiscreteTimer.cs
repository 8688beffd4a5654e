/*
 * Emits OnSecondPassed about once per second of game time. Update counts timer down by deltaTime
 * and decrements second each time it runs out. Reaching 0 fires the stream, and this component's
 * own subscription sets second back to 1 so the next second fires again.
 */
using System;
using UnityEngine;
using UniRx;
using Null = TorroLor.Null;

namespace DrasaRa.Bathyscapher.Presentation
{
    public class GlobalDiscreteTimer : MonoBehaviour
    {
        private IntReactiveProperty second = new IntReactiveProperty(1);
        private float timer = 1;
        
        private IObservable<Null> onSecondPassed;
        public IObservable<Null> OnSecondPassed =>
            onSecondPassed ?? (onSecondPassed = second.Where(val => val == 0).Select(val => (Null) null));

        void Awake()
        {
            OnSecondPassed.Subscribe(ResetSecondTimer);
        }
        
        void Update()
        {
            if (timer <= 0)
            {
                // Adding 1 instead of resetting keeps the overshoot, so a timer of -0.02 becomes
                // 0.98 and drift does not build up.
                timer += 1;
                second.Value -= 1;
            }
            timer -= Time.deltaTime;
        }

        private void ResetSecondTimer(Null n)
        {
            second.Value = 1;
        }
    }
}
