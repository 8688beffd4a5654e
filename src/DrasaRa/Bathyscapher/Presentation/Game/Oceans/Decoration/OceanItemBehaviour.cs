/*
 * Base for a decoration item. On the first LateUpdate after it is enabled, and only once the
 * subclass allows it, the item places itself just right of a region the subclass describes, at a
 * random height within bounds adjusted for the safe area. It returns itself once it leaves a box
 * padded by its own size. Disabling clears the prepared flag, so a reused item is placed again
 * when it is re-enabled. Returning hands the item to the dispenser's HideBehaviour, or destroys it
 * when no dispenser is set.
 */
using System;
using TorroLor.Utils.View.SafeArea;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Zenject;


namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
	public abstract class OceanItemBehaviour : MonoBehaviour
	{
		[SerializeField] private bool heightCheckEnabled = true;
		[SerializeField] private float scaleHeightBathyscapheMoveTutorial = 0.4f;
		[SerializeField] private float topOffset;
		[SerializeField] private float bottomOffset;
		[SerializeField] private float maxHeight;

		// public:
		[NonSerialized]
		public OceanDispencer dispencer;

		// protected:
		protected IScreenData screenData;
		protected abstract bool CanPrepare { get; }
		protected TutorialManager tutorialManager;
		
		protected abstract BehaviourCoord GenerateCoord();
		protected abstract void OnSizeChanged(Vector2 size);
		
		[Inject]
		private void Inject(TutorialManager tutorialManager)
		{
			this.tutorialManager = tutorialManager;
		}
		
		protected virtual void Awake()
		{
			SafeAreaDataContainer.TryGetData("game", out safeAreaData);
		}

		protected virtual void LateUpdate()
		{
			if (!prepared)
			{
				Prepare();
			}
			
			Vector3 pos = transform.position;
			// The item is out when it is left of topLeft.x, above topLeft.y, below bottomLeft.y,
			// or past twice the top-right screen x.
			if (pos.x < topLeft.x || pos.y > topLeft.y || pos.y < bottomLeft.y || xMaxPos < pos.x)
			{
				ReturnItem();
			}
		}
		
		// private:
		private bool prepared = false;
		private SafeAreaData safeAreaData;
		
		private Vector2 topLeft;
		private Vector2 bottomLeft;

		private float xMaxPos;

		protected void ReturnItem()
		{
			// Unity's overloaded equality makes a destroyed object compare equal to null, so a
			// return after destruction does nothing.
			if (this == null) return;
			if (dispencer != null)
			{
				dispencer.HideBehaviour(this);
			}
			else
			{
				Destroy(gameObject);
			}
		}
		
		protected virtual void OnDisable()
		{
			prepared = false;
		}
		
		private void Prepare()
		{
			if (!CanPrepare) return;

			BehaviourCoord coord = GenerateCoord();
			// Padding each bound by the larger side lets the item leave the region fully before it
			// is returned; a size of 2×3 pads by 3.
			float max = Mathf.Max(coord.size.x, coord.size.y);
			topLeft = coord.topLeft;
			topLeft.x -= max;
			topLeft.y += max;

			bottomLeft = coord.bottomLeft;
			bottomLeft.x -= max;
			bottomLeft.y -= max;

			xMaxPos = PositioningUtils.GetTopRightPosition(screenData.ScreenScale).x * 2;
			
			Vector3 pos = transform.position;
			pos.x = coord.topRight.x + max;

			// Converts safe-area insets from pixels to units. For example, screen height 2000,
			// area yMax 1900 and scale factor 2 give a top inset of 50 units, which lowers the
			// upper limit.
			float yOffsetTopUnits = (Screen.height - safeAreaData.Area.yMax) / safeAreaData.ScaleFactor;
			float yOffsetBottomUnits = safeAreaData.Area.yMin / safeAreaData.ScaleFactor;

			float maxY = coord.topRight.y;
			float maxYOffset = topOffset - yOffsetTopUnits;
			float minYOffset = bottomOffset + yOffsetBottomUnits;
			maxY += maxYOffset;
			// When the height check is on, maxHeight caps the upper bound of the random y.
			if (heightCheckEnabled && maxY > maxHeight)
			{
				maxY = maxHeight;
			}
			pos.y = UnityEngine.Random.Range(minYOffset, maxY);
			// Until the bathyscaphe move tutorial is completed, y is scaled toward 0, by 0.4 by
			// default.
			if (!tutorialManager.State.BathyscapheMoveCompleted)
			{
				pos.y *= scaleHeightBathyscapheMoveTutorial;
			}
			transform.position = pos;

			OnSizeChanged(coord.size);

			prepared = true;
		}

		protected struct BehaviourCoord
		{
			public Vector2 size;
			public Vector2 topLeft;
			public Vector2 bottomLeft;
			public Vector2 topRight;

			public BehaviourCoord(Vector2 size, Vector2 topLeft, Vector2 bottomLeft, Vector2 topRight)
			{
				this.size       = size;
				this.topLeft    = topLeft;
				this.bottomLeft = bottomLeft;
				this.topRight   = topRight;
			}
		}
	}
}
