/*
 * A quest button view. State toggles the opened and locked containers, the fill image shows
 * completion progress, and OnClick exposes the button's clicks.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.UI.Quests
{
	internal class QuestButtonController : MonoBehaviour
	{
		internal enum QuestState
		{
			Locked,
			Opened,
			Completed
		}

		[SerializeField] private GameObject openedQuestContainer;
		[SerializeField] private GameObject closedQuestContainer;
		[SerializeField] private Button button;
		[SerializeField] private Image fillImage;

		private QuestState mState;
		private IObservable<Unit> mOnClick;

		internal IObservable<Unit> OnClick
		{
			// The click observable is created on first access and reused afterwards.
			get { return mOnClick ?? (mOnClick = button.OnClickAsObservable()); }
		}

		internal QuestState State
		{
			get { return mState; }
			set
			{
				mState = value;

				// The Completed state activates neither container.
				openedQuestContainer.SetActive(mState == QuestState.Opened);
				closedQuestContainer.SetActive(mState == QuestState.Locked);
			}
		}

		internal void SetQuestCompleteValue(float value)
		{
			fillImage.fillAmount = value;
		}
	}
}
