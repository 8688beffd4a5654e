/*
 * Moves the bathyscaphe view between a surface position and a dive position, and tilts it to
 * follow its vertical motion. The control handler's diving and surfacing events start a LeanTween
 * toward one of two heights, and any running tween is cancelled first so that only one moves the
 * object. UpdateSize must run before the first dive or surfacing, because it computes the origin
 * and the dive depth from the safe area and the screen. Every move lowers the tween speed, and
 * Update restores it after a quiet period. Every frame the tilt eases toward an angle derived from
 * how far the object moved since the previous frame.
 */
using System;
using TorroLor.Utils;
using TorroLor.Utils.View.SafeArea;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.ViewModel.Game.Bathyscaphe;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class BathyscapheMover : MonoBehaviour
    {
        /// <summary>
        /// Bubble emission multipliers: the higher rate is set while diving and the lower one after
        /// surfacing.
        /// </summary>
        [SerializeField] private float moveDownEmissionRate = 100;
        [SerializeField] private float idleEmissionRate = 20;

        /// <summary>
        /// Per-frame vertical movement at which the tilt reaches its full angle; upward movement
        /// uses the "Up" pair, and downward movement uses the "Down" pair.
        /// </summary>
        [SerializeField] private float maxUpSpeedForRotate = 5f;
        [SerializeField] private float maxDownSpeedForRotate = 10f;
        [SerializeField] private float maxUpRotateAngle = 3f;
        [SerializeField] private float maxDownRotateAngle = 6f;
        [SerializeField] private float rotationSpeed = 30;

        /// <summary>
        /// Tween speed starts at maxMoveSpeed and drops by moveSlowdownStep on each move, down to
        /// minMoveSpeed. It returns to the maximum after resetSpeedTime seconds without a move.
        /// </summary>
        [SerializeField] private float maxMoveSpeed = 200;
        [SerializeField] private float minMoveSpeed = 20f;
        [SerializeField] private float moveSlowdownStep = 15;
        [SerializeField] private float resetSpeedTime = 2;

        /// <summary>
        /// maxHeight caps the computed dive depth. topOffset and bottomOffset shift the layout away
        /// from the top and bottom edges of the safe area.
        /// </summary>
        [SerializeField] private float maxHeight = 250f;
        [SerializeField] private float topOffset = -160;
        [SerializeField] private float bottomOffset = 220;

        [SerializeField]
        private BathyscapheController bathyscaphe;

        [SerializeField]
        private ParticleSystem bubbleParticle;

        private BathyscapheControlHandler controlHandler;
        private CompositeDisposable disposable = new CompositeDisposable();
        private BathyscaphesViewModelContainer bathyscapheViewModels;
        private BathyscapheModule bathyscapheModule;

        private IScreenData screenData;
        private SafeAreaData safeAreaData;

        private RectTransform rect;
        /// <summary>
        /// Surface position and dive depth, both set only by UpdateSize. A dive targets origin.y -
        /// moveDownYOffset.
        /// </summary>
        private Vector3 origin;
        private float moveDownYOffset;

        private float moveSpeed;
        private float resetSpeedTimer;

        /// <summary>
        /// LeanTween id of the running move, or -1 when no move is tracked.
        /// </summary>
        private int moveTweenId = -1;

        /// <summary>
        /// Local y from the previous frame, used to measure per-frame movement for the tilt.
        /// </summary>
        private float yPrevPoint;

        private float currentRotation;
        private float neededRotation;

        [Inject]
        private void Inject(BathyscapheControlHandler controlHandler, GameConfiguration config,
            IGamingManager gamingManager, IScreenData screenData)
        {
            this.screenData = screenData;
            this.controlHandler = controlHandler;

            bathyscapheViewModels = config.collections.bathyscapheViews;
            bathyscapheModule = gamingManager.State.BathyscapheModule;
        }

        private void Awake()
        {
            SafeAreaDataContainer.TryGetData("game", out safeAreaData);
            
            moveSpeed = maxMoveSpeed;
            rect = GetComponent<RectTransform>();

            // Each size change recomputes the surface position and the dive depth.
            bathyscaphe.OnSizeUpdate.Subscribe(UpdateSize);

            controlHandler.OnDiving.Subscribe(_ =>
            {
                MoveDown();
            }).AddTo(disposable);

            controlHandler.OnSurfacing.Subscribe(_ =>
            {
                MoveUp();
            }).AddTo(disposable);
        }

        private void OnDestroy()
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }

            disposable = null;
        }

        private void Update()
        {
            RotateBathyscaphe();

            // The timer is idle at zero or below. Only the frame on which it crosses from positive
            // to zero or below resets the speed.
            if (resetSpeedTimer <= 0f)
            {
                return;
            }

            resetSpeedTimer -= Time.deltaTime;

            if (resetSpeedTimer > 0f)
            {
                return;
            }

            moveSpeed = maxMoveSpeed;
        }

        private void RotateBathyscaphe()
        {
            float y = transform.localPosition.y;

            // Skips the work while the object is still and the tilt has already settled.
            if (y == yPrevPoint && currentRotation == neededRotation)
            {
                return;
            }

            float yDifferent = y - yPrevPoint;
            // Mathf.Sign returns 1 for zero. Once the object stops, yDifferent is 0, the target
            // angle becomes 0, and the tilt eases back to level.
            float ySign = Mathf.Sign(yDifferent);
            yDifferent = Mathf.Abs(yDifferent);
            float yMaxSpeedForRotate = ySign > 0 ? maxUpSpeedForRotate : maxDownSpeedForRotate;
            float maxRotateAngle = ySign > 0 ? maxUpRotateAngle : maxDownRotateAngle;

            if (yDifferent > yMaxSpeedForRotate)
            {
                yDifferent = yMaxSpeedForRotate;
            }

            // Movement is clamped to the threshold and mapped linearly onto the angle. Moving down
            // 5 units in a frame gives min(5,10)/10 = 0.5 of 6, which is 3 degrees times the sign
            // -1, so -3.
            neededRotation = Mathf.Lerp(0f, maxRotateAngle, yDifferent/yMaxSpeedForRotate)*ySign;
            currentRotation = Mathf.LerpAngle(currentRotation, neededRotation, Time.fixedDeltaTime*rotationSpeed);

            // Snaps to the target once it is close, so the early-return check above can match
            // exactly.
            if (Mathf.Abs(currentRotation - neededRotation) < Mathf.Epsilon)
            {
                currentRotation = neededRotation;
            }

            transform.localRotation = Quaternion.Euler(0f, 0f, currentRotation);

            yPrevPoint = y;
        }

        private void UpdateSize(Vector2 size)
        {
            rect.sizeDelta = size;

            var offset = bathyscapheViewModels.GetById(bathyscapheModule.Bathyscaphe.Id).offset;
            
            var position = rect.localPosition;

            // Safe-area insets, converted from screen pixels into layout units: the top inset
            // comes from Screen.height - yMax, and the bottom inset from yMin.
            float areaOffset = (Screen.height - safeAreaData.Area.yMax) / safeAreaData.ScaleFactor;
            float areaOffsetYMin = safeAreaData.Area.yMin / safeAreaData.ScaleFactor;

            float offsetByTop = (topOffset  - areaOffset);
            float offsetByBottom = (bottomOffset + areaOffsetYMin);
            
            // Example with no insets and a top-left y of 800: 800 - 160 - 220 = 420, which is then
            // capped to 250. The origin y is 250 + offset.y + 220, and a dive moves down by 250.
            float y = PositioningUtils.GetTopLeftPosition(screenData.ScreenScale).y + offsetByTop - offsetByBottom;
            y = Mathf.Min(y, maxHeight);

            origin = new Vector3(offset.x, 
                y + offset.y + offsetByBottom, 
                position.z);
            rect.localPosition = origin;

            moveDownYOffset = y;
        }

        private void MoveDown()
        {
            var emission = bubbleParticle.emission;
            emission.rateOverTimeMultiplier = moveDownEmissionRate;

            CancelMoveTween();

            var target = origin.y - moveDownYOffset;
            // Duration is distance divided by the current speed. Covering 250 units at 200 takes
            // 1.25s, and after two quick moves the speed is 170.
            var time = Mathf.Abs(rect.localPosition.y - target)/moveSpeed;

            var position = rect.localPosition;
            
            moveTweenId = LeanTween.moveLocal(gameObject, new Vector3(position.x, target, origin.z), time)
                .setEase(LeanTweenType.easeOutBack).uniqueId;

            Slowdown();
        }

        private void MoveUp()
        {
            var emission = bubbleParticle.emission;
            emission.rateOverTimeMultiplier = idleEmissionRate;

            CancelMoveTween();

            // Surfacing always times itself at maxMoveSpeed, yet it still lowers the speed used by
            // the next dive.
            var time = Mathf.Abs(rect.localPosition.y- origin.y)/maxMoveSpeed;
            
            var position = rect.localPosition;
            
            moveTweenId = LeanTween.moveLocal(gameObject, new Vector3(position.x, origin.y, origin.z), time)
                .setEase(LeanTweenType.easeOutBack).uniqueId;

            Slowdown();
        }

        private void CancelMoveTween()
        {
            if (moveTweenId < 0)
            {
                return;
            }

            LeanTween.cancel(moveTweenId);
            moveTweenId = -1;
        }

        private void Slowdown()
        {
            // Restarts the quiet-period timer, so the slowdown lasts until no move happens for
            // resetSpeedTime seconds.
            resetSpeedTimer = resetSpeedTime;

            moveSpeed -= moveSlowdownStep;

            if (moveSpeed < minMoveSpeed)
            {
               moveSpeed = minMoveSpeed;
            }
        }

    }
}
