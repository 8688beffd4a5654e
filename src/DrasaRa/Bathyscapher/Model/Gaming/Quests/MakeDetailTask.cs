/*
 * Quest task to craft one bathyscaphe detail. StartTask picks a target through SelectDetail unless
 * one was restored from a save. It ends at once if the target is missing or already crafted,
 * installed or old. Otherwise it listens to bathyscaphe replacement, crafting and installing until
 * one of them completes it. Only the target id is saved.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public sealed class MakeDetailTask : Task
    {
        #region Fields
        private const string idDetailKey = "id";
        /// <summary>
        /// Target detail id, where 0 means none is chosen yet. The JSON constructor leaves it at 0,
        /// while the copy constructor and ReadSave set it.
        /// </summary>
        private int idDetail;
        /// <summary>
        /// Stored by StartTask so OnDetailInstalled can reach the current bathyscaphe.
        /// </summary>
        private BathyscapheModule module;
        #endregion

        #region Constructors
        public MakeDetailTask(JSONNode json) : base(json)
        {
        }

        public MakeDetailTask(Task task) : base(task)
        {
            idDetail = ((MakeDetailTask)task).idDetail;
        }
        #endregion

        #region Properties
        public int IdDetail
        {
            get { return idDetail; }
        }
        #endregion

        #region Serialization
        protected override JSONNode ToJSONData()
        {
            return new JSONObject { [idDetailKey] = idDetail };
        }

        public override void ReadSave(JSONNode saveData)
        {
            idDetail = saveData[idDetailKey];
        }
        #endregion

        #region Task
        public override void StartTask(IGamingState state)
        {
            module = state.BathyscapheModule;
            SelectDetail(state.BathyscapheModule.Bathyscaphe);
            // Still 0 means SelectDetail found no candidate, so a crafted detail, or an installed
            // one if none are crafted, becomes the target and the task ends. Writing the field
            // directly does not emit OnCompleted.
            if (idDetail == 0)
            {
                IList<Detail> details = state.BathyscapheModule.Bathyscaphe.CraftedDetails;
                if (details.Count == 0)
                {
                    details = state.BathyscapheModule.Bathyscaphe.InstalledDetails;
                }
                idDetail = details[UnityEngine.Random.Range(0, details.Count)].Id;
                completed = true;
                return;
            }
            Detail detail = state.BathyscapheModule.Bathyscaphe.GetDetailWithId(idDetail);
            if (detail == null)
            {
                completed = true;
                return;
            }
            // A target that is already crafted, installed or old needs no work, so the task ends
            // without subscribing.
            if (state.BathyscapheModule.Bathyscaphe.IsDetailCrafted(detail) ||
                state.BathyscapheModule.Bathyscaphe.IsDetailInstalled(detail) ||
                state.BathyscapheModule.Bathyscaphe.IsOldDetail(detail))
            {
                completed = true;
                return;
            }
            // All three share one CompositeDisposable, so the handler that completes the task
            // passes them to SafeUnsubscribe together.
            state.BathyscapheModule.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled).AddTo(subscription);
            state.BathyscapheModule.Bathyscaphe.OnDetailCrafted.Subscribe(OnDetailCrafted).AddTo(subscription);
            state.BathyscapheModule.Bathyscaphe.OnDetailInstalled.Subscribe(OnDetailInstalled).AddTo(subscription);
        }

        public void OnDetailInstalled(Detail detail)
        {
            // Ignores which detail was installed and only checks whether the target has become old
            // on the current bathyscaphe.
            if (module.Bathyscaphe.IsOldDetail(module.Bathyscaphe.GetDetailWithId(idDetail)))
            {
                Completed = true;
                RxUtils.SafeUnsubscribe(ref subscription);
            }
        }

        public void OnDetailCrafted(Detail detail)
        {
            if (detail.Id == idDetail)
            {
                Completed = true;
                RxUtils.SafeUnsubscribe(ref subscription);
            }
        }

        public void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            // A new bathyscaphe lacking the target can never satisfy the task, so the task ends.
            Detail detail = bathyscaphe.GetDetailWithId(idDetail);
            if (detail == null)
            {
                Completed = true;
                RxUtils.SafeUnsubscribe(ref subscription);
            }
        }
        #endregion

        #region Support methods
        /// <summary>
        /// Picks randomly among the lowest-level not-crafted details, skipping the tutorial's
        /// neededDetail. Example: levels 3, 2, 2 set lvl to 3 and then 2, leaving the two level-2
        /// ids. Leaves idDetail at 0 when no candidate exists.
        /// </summary>
        public void SelectDetail(Bathyscaphe bathyscaphe)
        {
            if (idDetail != 0)
            {
                return;
            }
            IList<Detail> details = bathyscaphe.NotCraftedDetails;
            int lvl = -1;
            var ids = new List<int>();
            for (int i = 0; i < details.Count; i++)
            {
                if (GameController.Instance.TutorialManager.BaseData.neededDetail == details[i].Id)
                {
                    continue;
                }
                if (lvl == -1 || details[i].Level < lvl)
                {
                    lvl = details[i].Level;
                    ids.Clear();
                    ids.Add(details[i].Id);
                }
                else if (details[i].Level == lvl)
                {
                    ids.Add(details[i].Id);
                }
            }
            // lvl carries over, so unlock candidates are limited to levels at or below the lowest
            // not-crafted level, and they are used only when ids is empty.
            details = bathyscaphe.DetailsToUnlock;
            var unlockIds = new List<int>();
            for (int i = 0; i < details.Count; i++)
            {
                if (GameController.Instance.TutorialManager.BaseData.neededDetail == details[i].Id)
                {
                    continue;
                }
                if (lvl == -1 || details[i].Level < lvl)
                {
                    lvl = details[i].Level;
                    unlockIds.Clear();
                    unlockIds.Add(details[i].Id);
                }
                else if (details[i].Level == lvl)
                {
                    unlockIds.Add(details[i].Id);
                }
            }
            if (ids.Count > 0)
            {
                idDetail = ids[UnityEngine.Random.Range(0, ids.Count)];
            }
            else if (unlockIds.Count > 0)
            {
                idDetail = unlockIds[UnityEngine.Random.Range(0, unlockIds.Count)];
            }
        }
        #endregion
    }
}
