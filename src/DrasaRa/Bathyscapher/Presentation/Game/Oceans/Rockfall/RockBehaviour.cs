/*
 * Moves one falling rock. On its first LateUpdate after being enabled, it sizes its circle
 * collider from the sprite and starts at the right screen edge at a random height. It also picks a
 * random speed and angle. Each frame it moves by that vector. Once outside the bounds set in
 * Prepare, it returns itself and reports a dodge, unless it ricocheted. Ricochet reflects the
 * motion off whatever a raycast toward another transform hits. Clicks are passed on to the
 * bathyscaphe control handler, and a return that comes during a press waits until OnMouseUp.
 */
using System;
using UniRx;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Zenject;
using Sprite = UnityEngine.Sprite;
using SpriteRenderer = UnityEngine.SpriteRenderer;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Rockfall
{
    public class RockBehaviour : MonoBehaviour
    {
        [SerializeField] private LayerMask layerMask;
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private CircleCollider2D circleCollider;
        /// <summary>
        /// Lower limit of the random start height, as a fraction from the bottom to the top of the
        /// screen; 0.5 keeps starts in the upper half.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float yStartValue = .5f;
        /// <summary>
        /// Speed is drawn from dropSpeed ± dropSpeedSpread, so the defaults give 20 to 80 units per
        /// second.
        /// </summary>
        [SerializeField] private float dropSpeed = 50f;
        [SerializeField] private float dropSpeedSpread = 30f;
        [SerializeField] private float dropAngle;
        [SerializeField] private float dropAngleSpread;

        /// <summary>
        /// Set by RockDispencer on spawn. rock links this item to its model rock until the item is
        /// hidden.
        /// </summary>
        public Bathyscaphes.BathyscapheControlHandler bathyscapheControlHandler;
        public Rock rock;
        [NonSerialized]
        public RockDispencer dispencer;
        
        private IScreenData screenData;
        private Model.Gaming.Quests.QuestManager questManager;
        private bool prepared;
        /// <summary>
        /// Local-space bounds. Prepare stores the lower y limit in yMax and the upper one in yMin,
        /// and LateUpdate reads them the same way.
        /// </summary>
        private Rect disablePos = new Rect();
        private float speed;
        private Vector2 moveVector;
        
        /// <summary>
        /// A return requested while the rock is pressed is held in returnItem and finished in
        /// OnMouseUp.
        /// </summary>
        private bool onMouseDown;
        private bool returnItem;
        /// <summary>
        /// ricochet suppresses the dodge report, and dodgeReported lets it fire at most once per
        /// launch.
        /// </summary>
        private bool ricochet;
        private bool dodgeReported;

        public Sprite Sprite
        {
            set => spriteRenderer.sprite = value;
        }

        [Inject]
        private void Inject(IScreenData screenData, IGamingManager gamingManager)
        {
            this.screenData = screenData;
            questManager = gamingManager.State.QuestManager;
        }
        
        /// <summary>
        /// Casts from this rock toward other, using the squared distance as the range. On a hit, it
        /// sends the current speed along the direction reflected by the hit normal. For example, a
        /// direction of 0,-1 against a normal of 0,1 becomes 0,1.
        /// </summary>
        public void Ricochet(Transform other)
        {
            var direction = other.position - transform.position;
            var raycast = Physics2D.Raycast(transform.position, direction.normalized, direction.sqrMagnitude, layerMask);
            if (raycast.collider != null)
            {
                var collidedSide = Vector2.Reflect(direction.normalized, raycast.normal).normalized;
                moveVector = collidedSide * speed;
                ricochet = true;
            }
        }

        private void OnDisable()
        {
            // Clearing prepared makes a reused rock relaunch on its next LateUpdate.
            prepared = false;
        }

        private void LateUpdate()
        {
            if (!prepared) Prepare();

            // The move is applied in the rock's own space, so rotating the transform also turns
            // its path.
            transform.Translate(moveVector * Time.deltaTime, Space.Self);
            
            var pos = transform.localPosition;
            
            // Example: a 1 by 1 rock with the top-right at 5,3 is returned once x leaves -0.5 to
            // 10 or y leaves -0.5 to 6.
            if (pos.x < disablePos.xMin || pos.y < disablePos.yMax || 
                pos.x > disablePos.xMax || pos.y > disablePos.yMin)
            {
                ReturnItem();
            }
        }

        private void ReturnItem()
        {
            // The first exit of a rock that has not ricocheted counts as a dodge, whether or not
            // the return is held for a press.
            if (!ricochet && !dodgeReported)
            {
                dodgeReported = true;
                questManager.OnDodgeRocksSubject.OnNext(null);
            }

            returnItem = true;

            if (onMouseDown)
            {
                return;
            }

            // The sprite is cleared before hiding, so a pooled rock holds none until DropRock sets
            // a new one.
            Sprite = null;

            if (dispencer != null)
            {
                dispencer.HideBehaviour(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Needs the sprite that DropRock sets after Spawn, which is why it runs from LateUpdate
        /// rather than OnEnable.
        /// </summary>
        private void Prepare()
        {
            var topRight = PositioningUtils.GetTopRightPosition(screenData.ScreenScale);
            var bottomRight = PositioningUtils.GetBottomRightPosition(screenData.ScreenScale);

            var rectWidth = spriteRenderer.sprite.rect.width / spriteRenderer.sprite.pixelsPerUnit * transform.localScale.x;
            var rectHeight = spriteRenderer.sprite.rect.height / spriteRenderer.sprite.pixelsPerUnit * transform.localScale.x;
            // The radius is the mean of the unscaled width and height, halved; for example, 1.2
            // and 0.8 give 0.5.
            circleCollider.radius = Mathf.Lerp(rectWidth / transform.localScale.x, rectHeight / transform.localScale.x, 0.5f) / 2f;

            // Start x is the right edge, and y lies between yStartValue and 1 of the way from
            // bottom to top. Half the size is then added to both.
            var startPos = CalculatePosition(topRight.x, bottomRight.y, topRight.y, yStartValue);
            var pos = (Vector2)transform.localPosition;
            pos.x = startPos.x + rectWidth * .5f;
            pos.y = startPos.y + rectHeight * .5f;
            transform.localPosition = pos;

            var angle = UnityEngine.Random.Range(dropAngle - dropAngleSpread, dropAngle + dropAngleSpread);
            speed = UnityEngine.Random.Range(dropSpeed - dropSpeedSpread, dropSpeed + dropSpeedSpread);
            // Straight down, rotated by an angle drawn from dropAngle ± dropAngleSpread.
            moveVector = (Vector2.down * speed).Rotate(angle);

            disablePos.xMin = -rectWidth * .5f;
            disablePos.yMax = -rectHeight * .5f;
            disablePos.xMax = topRight.x * 2f;
            disablePos.yMin = topRight.y * 2f;

            prepared = true;
            // The launch flags reset here, once the new flight is set up.
            returnItem = false;
            ricochet = false;
            dodgeReported = false;
        }

        private Vector2 CalculatePosition(float x, float yStart, float yEnd, float yMinValue)
        {
            var randY = UnityEngine.Random.Range(yMinValue, 1f);
            float y = Mathf.Lerp(yStart, yEnd, randY);
            var res = new Vector2(x, y);
            return res;
        }

        private void OnMouseDown()
        {
            onMouseDown = true;
            bathyscapheControlHandler.OnMouseDown();
        }

        /// <summary>
        /// Public; it finishes a return that was held while the rock was pressed.
        /// </summary>
        public void OnMouseUp()
        {
            onMouseDown = false;
            if (returnItem)
            {
                returnItem = false;
                ReturnItem();
            }
            bathyscapheControlHandler.OnMouseUp();
        }
    }
}
