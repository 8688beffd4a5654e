/*
 * Runs the quest chain. The constructor loads the quest configurations and sorts them, PostInit
 * restores or creates the current quest once the game state is ready, and each completion advances
 * to the next quest in the sorted list. Quests stay blocked until the journey passes a configured
 * kilometre and metre threshold, which journey subscriptions check. Completing a quest enqueues
 * it, awards flags and reports analytics; ToJSON saves the current quest, whether it was completed
 * and the last completion time.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public class QuestManager : IEncodable, IPostInitiable
	{
		private Queue<Quest> completedQuests = new Queue<Quest>();
		private long lastQuestTime = -1;
		private const string currentQuestDataKey = "crnt_qst_dt";
		private const string currentQuestCompletedKey = "crnt_qst_cmpltd";
		private const string lastQuestTimeKey = "lst_qst_tm";
		private Base baseData;
		private IGamingState gamingState;
		private JSONNode saveData;
		private IDisposable questSub;
		private CompositeDisposable journeySubs = new CompositeDisposable();
		private List<Quest.Base> quests = new List<Quest.Base>();
		private BoolReactiveProperty questsBlocked = new BoolReactiveProperty(true);
		private Subject<TorroLor.Null> onShareSubject = new Subject<TorroLor.Null>();
		private Subject<TorroLor.Null> onDodgeRocksSubject = new Subject<TorroLor.Null>();
		private Subject<TorroLor.Null> onEndTasksCompleted = new Subject<TorroLor.Null>();
		private ReactiveProperty<Quest> currentQuest = new ReactiveProperty<Quest>();
		
		public QuestManager(IGamingState gamingState, IProvidersRepository repository, JSONNode saveData)
		{
			this.gamingState = gamingState;
			this.saveData = saveData;
			baseData = repository.GameConfiguration.data.questManager;
			QuestsContainer questsContainer = repository.GameConfiguration.collections.quests;
			quests.AddRange(questsContainer);
			// Sorted by Quest.Base's own comparison; positions in this list define the quest order
			// that QuestOnCompleted follows.
			quests.Sort();
		}

		public Quest CurrentQuest
		{
			get { return currentQuest.Value; }
		}
		
		public IObservable<TorroLor.Null> OnShare
		{
			get { return this.onShareSubject; }
		}

		public Subject<TorroLor.Null> OnShareSubject
		{
			get { return this.onShareSubject; }
		}

		public IObservable<TorroLor.Null> OnDodgeRocks
		{
			get { return this.onDodgeRocksSubject; }
		}

		public Subject<TorroLor.Null> OnDodgeRocksSubject
		{
			get { return this.onDodgeRocksSubject; }
		}
		
		public IObservable<Quest> OnCurrentQuestChanged
		{
			get { return currentQuest; }
		}
		
		public IObservable<TorroLor.Null> OnEndTasksCompleted
		{
			get { return this.onEndTasksCompleted; }
		}
		
		public bool IsQuestsBlocked
		{
			get { return this.questsBlocked.Value; }
		}

		public IObservable<bool> OnQuestBlockStateChanged
		{
			get { return this.questsBlocked; }
		}
		
		public Queue<Quest> CompletedQuests
		{
			get { return this.completedQuests; }
		}
		
		~QuestManager()
		{
			RxUtils.SafeUnsubscribe(ref journeySubs);
		}
		
		void IPostInitiable.PostInit()
		{
			// A missing or zero saved time falls back to the current session time, so the first
			// quest's analytics duration is measured from now.
			lastQuestTime = saveData == null || saveData[lastQuestTimeKey].AsLong == 0 ? gamingState.TotalSessionTime : saveData[lastQuestTimeKey].AsLong;
			// A quest saved as completed is not rebuilt. Its index is found and passed on, because
			// CurrentQuest is still null here, so QuestOnCompleted skips the reward step and moves
			// straight to the next quest.
			if (saveData != null && saveData[currentQuestCompletedKey].AsBool)
			{
				int idQuest = QuestBuilder.GetIdQest(saveData[currentQuestDataKey]);
				foreach (var q in quests)
				{
					if (idQuest == q.Id)
					{
						QuestOnCompleted(quests.IndexOf(q));
						break;
					}
				}
					
				return;	
			}
			
			Journey journey = this.gamingState.Journey;
			bool isBlocked = journey.Kilometers < baseData.openQuestsKm;
			// Meters decide only at exactly the threshold kilometre. For example, with 2 km and
			// 500 m configured, 2 km 300 m is blocked and 3 km 0 m is open.
			if(!isBlocked && journey.Kilometers == baseData.openQuestsKm)
				isBlocked = journey.Meters < baseData.openQuestsMeters;
			
			if (questsBlocked.Value != isBlocked)
				questsBlocked.Value = isBlocked;

			if (isBlocked)
			{
				currentQuest.Value = null;
				journey.OnKilometersChanged.Subscribe(OnKilometersUpdate).AddTo(journeySubs);
				journey.OnMetersChanged.Subscribe(OnMetersUpdate).AddTo(journeySubs);
				return;
			}
			
			currentQuest.Value = QuestBuilder.CreateQuest(gamingState, quests, saveData != null ? saveData[currentQuestDataKey] : null);
			
			if (CurrentQuest == null)
				return;
			
			if (CurrentQuest.Completed)
			{
				QuestOnCompleted();
			}
			else
			{
				questSub = CurrentQuest.OnCompleted.Subscribe(_ => QuestOnCompleted());
			}
		}

		/// <summary>
		/// Index -1 means look up the current quest's position; callers pass an index when
		/// CurrentQuest is not set.
		/// </summary>
		private void QuestOnCompleted(int index = -1)
		{
			if (CurrentQuest != null)
			{
				completedQuests.Enqueue(currentQuest.Value);
				gamingState.Journey.LocationFlagsProcessor.AddFlags(FlagsCount(CurrentQuest));
				AnalyticsManager.Instance.QuestCompleted(CurrentQuest.BaseData.Id, gamingState.TotalSessionTime - lastQuestTime);
				lastQuestTime = gamingState.TotalSessionTime;
			}
			
			RxUtils.SafeUnsubscribe(ref questSub);

			if (index == -1)
			{
				index = quests.Contains(CurrentQuest.BaseData) ? quests.IndexOf(CurrentQuest.BaseData) : -1;
			}
			
			if (index == -1)
				return;
			
			
			Quest nextQuest = null;
			
			// Quests from index + 1 onward are built in turn. Any that report completed on
			// creation are queued and their flags awarded, until CreateQuest returns an open quest
			// or null.
			int i = index + 1;
			if(quests.Count > index)
			{
				while ((nextQuest = QuestBuilder.CreateQuest(gamingState, quests, null, index: i)) != null)
				{
					if (nextQuest.Completed)
					{
						completedQuests.Enqueue(nextQuest);
						gamingState.Journey.LocationFlagsProcessor.AddFlags(FlagsCount(nextQuest));
						i++;
						continue;
					}

					break;
				}
				if(nextQuest != null)
				{
					currentQuest.Value = nextQuest;
					questSub = CurrentQuest.OnCompleted.Subscribe(_ => QuestOnCompleted());
				}
			}
			
			
			// Fires when the chain has no open quest left: either there is no current quest, or
			// the current one is completed, which it stays when no next quest was built.
			if(CurrentQuest == null || currentQuest.Value.Completed)
				onEndTasksCompleted.OnNext(null);
		}

		public int FlagsCount(Quest quest)
		{
			// A flags value of 0 in the quest config means the manager's default count.
			return quest.BaseData.flags == 0 ? baseData.defaultFlags : quest.BaseData.flags;
		}
		
		public JSONNode ToJSON()
		{
			JSONObject data = new JSONObject();
			data[lastQuestTimeKey] = lastQuestTime;
			
			if (currentQuest.Value != null)
			{
				data[currentQuestDataKey] = ((IEncodable)currentQuest.Value).ToJSON();
				data[currentQuestCompletedKey] = CurrentQuest.Completed;
			}
			else if(saveData != null)
			{
				data[currentQuestDataKey] = saveData[currentQuestDataKey];
				data[currentQuestCompletedKey] = saveData[currentQuestCompletedKey];
			}

			return data;
		}

		#region Needs group for QuestBlock

		private void OnKilometersUpdate(PLong km)
		{
			CheckForUnblock();
		}

		private void OnMetersUpdate(PFloat meters)
		{
			CheckForUnblock();
		}

		private void CheckForUnblock()
		{
			// Once quests are unblocked, further kilometre or meter events just dispose the
			// journey subscriptions.
			if (!questsBlocked.Value)
			{
				RxUtils.SafeUnsubscribe(ref journeySubs);
				return;
			}
			
			bool isLocked = gamingState.Journey.Kilometers < baseData.openQuestsKm;
			
			if (!isLocked && gamingState.Journey.Kilometers == baseData.openQuestsKm)
				isLocked = gamingState.Journey.Meters < baseData.openQuestsMeters;

			if (isLocked)
				return;
			
			// Unblocking builds the first quest without save data, and only then turns
			// questsBlocked false.
			RxUtils.SafeUnsubscribe(ref journeySubs);
			currentQuest.Value = QuestBuilder.CreateQuest(gamingState, quests, null);
			questsBlocked.Value = false;

			if (CurrentQuest != null)
			{
				if (CurrentQuest.Completed)
				{
					QuestOnCompleted();
				}
				else
				{
					questSub = CurrentQuest.OnCompleted.Subscribe(_ => QuestOnCompleted());
				}
			}
		}

		#endregion

		#region Quest

		/// <summary>
		/// Manager-level config: the default flags per quest and the kilometre and metre values
		/// that unlock quests.
		/// </summary>
		public class Base
		{
			public readonly int defaultFlags;
			public readonly long openQuestsKm;
			public readonly float openQuestsMeters;
			public Base(JSONNode node)
			{
				defaultFlags = node["default_flags"].AsInt;
				openQuestsKm = node["open_km"].AsLong;
				openQuestsMeters = node["open_meters"].AsFloat;
			}
		}
		
		#endregion
	}
}
