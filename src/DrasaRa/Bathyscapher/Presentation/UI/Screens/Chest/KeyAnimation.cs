/*
 * Flies a key image from startKey into a keyhole in timed stages and then hands over to the
 * keyhole. It starts fully opaque at startKey with zero scale and no rotation, grows to 1.5 while
 * sliding horizontally to 30 units left of the keyhole, and after 0.2 s moves 30 left and 20 up
 * from it while turning -90 degrees. It then reaches the keyhole exactly, fades out and scales
 * back to 1 over 0.1 s, after which FinishAnimation calls the callback and the keyhole's
 * RunAnimation.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public class KeyAnimation : MonoBehaviour
	{
		[SerializeField]
		private RectTransform startKey;

		private Action OnEndKeyMove;

		private KeyholeController keyholeController;

		private LTSeq sequence;

		private RectTransform rectTransform;
		private Image image;

		private RectTransform RectTransform
		{
			get { return rectTransform ?? (rectTransform = GetComponent<RectTransform>()); }
		}


		private Image Image
		{
			get { return image ?? (image = GetComponent<Image>()); }
		}
		
		public void PlayAnimation(KeyholeController keyholeController, Action OnEndKeyMove)
		{
			this.keyholeController = keyholeController;
			this.OnEndKeyMove = OnEndKeyMove;
			// The target is captured once, so a keyhole that moves during the flight is not
			// followed.
			var endPosition = (Vector2)keyholeController.getPosition();
			
			Image.color = new Color(1, 1, 1, 1);
			
			RectTransform.position = startKey.position;
			RectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
			RectTransform.localScale = new Vector3(0, 0, 0);
			
			sequence = LeanTween.sequence();
			
			sequence.append(() =>
			{
				// A destroyed Unity object compares equal to null, so the queued steps do nothing
				// after destruction.
				if (gameObject == null)
                {
					return;
				}
				
				LeanTween.scale(gameObject, new Vector3(1.5f, 1.5f, 1), 0.1f);
				LeanTween.alphaGraphic(Image, 1, 0.1f);
				LeanTween.moveAnchored(RectTransform,
					RectTransform.anchoredPosition + new Vector2(endPosition.x - RectTransform.position.x - 30, 0), 0.2f);
			});

			sequence.append(() =>
			{
				sequence = null;

				if (gameObject == null)
                {
					return;
				}
				
				LeanTween.delayedCall(gameObject, 0.2f, 
				()=> 
				{
					AnimationPart2(endPosition);
				});
			});
		}

		private void AnimationPart2(Vector3 endPosition)
		{
			LeanTween.moveAnchored(RectTransform,
				RectTransform.anchoredPosition + new Vector2(endPosition.x - RectTransform.position.x - 30, endPosition.y - RectTransform.position.y+20), 0.2f);
			LeanTween.rotate(gameObject, new Vector3(0, 0, -90), 0.2f);
			LeanTween.delayedCall(gameObject, 0.2f, () => AnimationPart3(endPosition));
		}

		private void AnimationPart3(Vector3 endPosition)
		{
			LeanTween.moveAnchored(RectTransform,
				RectTransform.anchoredPosition + new Vector2(endPosition.x - RectTransform.position.x, endPosition.y - RectTransform.position.y), 0.1f);
			LeanTween.alphaGraphic(Image, 0, 0.1f);
			LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.1f);
			LeanTween.delayedCall(gameObject, 0.1f, FinishAnimation);
		}

		private void FinishAnimation()
		{
			OnEndKeyMove();
			keyholeController.RunAnimation();
		}

		/// <summary>
		/// Cancels every tween and delayed call bound to this object, which stops the staged chain
		/// before FinishAnimation can run.
		/// </summary>
		private void OnDestroy()
		{
			LeanTween.cancel(gameObject);
		}
	}
}
