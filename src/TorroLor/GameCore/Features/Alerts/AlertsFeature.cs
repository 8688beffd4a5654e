/*
 * Shows queued alerts one window at a time, each built as a plain GameObject tree: header and
 * message texts, then one button per entry with its label. AddAlert queues and calls ShowNext,
 * which does nothing while current is set; a click destroys the window, runs that button's
 * callback and calls ShowNext again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.GameCore.Features.Alerts
{
    /// <summary>
    /// Shows alerts one at a time under the alerts root given at start; alerts added while one is on
    /// screen wait in order.
    /// </summary>
    public sealed class AlertsFeature : Feature
    {
        private AlertsFeatureConfig config;
        private Transform root;
        private readonly Queue<Alert> queue = new Queue<Alert>();
        /// <summary>
        /// The window on screen, or null; ShowNext opens a new one only when this is null.
        /// </summary>
        private GameObject current;

        internal AlertsFeature(AlertsFeatureConfig config)
            : base((int)FeaturePriority.Alerts, "Alerts Feature")
        {
            this.config = config;
        }

        public void AddAlert(Alert alert)
        {
            if (alert == null)
            {
                // A null alert is dropped, so it never takes a place in the queue.
                return;
            }
            queue.Enqueue(alert);
            ShowNext();
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            root = initData != null ? initData.alertsRoot : null;
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        private void ShowNext()
        {
            if (current != null || queue.Count == 0)
            {
                return;
            }
            var alert = queue.Dequeue();
            current = new GameObject($"Alert ({alert.Type})");
            // Passing false keeps the local layout values instead of recomputing them for the new
            // parent.
            current.transform.SetParent(root, false);
            AddText(current.transform, "Header", alert.Header);
            AddText(current.transform, "Message", alert.Message);
            foreach (var pair in alert.Buttons)
            {
                // Each listener closes over its own button's callback.
                var onClick = pair.Value;
                var button = new GameObject("Button").AddComponent<Button>();
                button.transform.SetParent(current.transform, false);
                AddText(button.transform, "Text", pair.Key);
                button.onClick.AddListener(() => Close(onClick));
            }
        }

        private void Close(Block onClick)
        {
            // The window goes before the callback runs, so an alert the callback adds is shown at
            // once.
            Object.Destroy(current);
            current = null;
            DelegateUtils.SafeInvoke(onClick);
            ShowNext();
        }

        private static void AddText(Transform parent, string name, string value)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<Text>().text = value;
        }
    }
}
