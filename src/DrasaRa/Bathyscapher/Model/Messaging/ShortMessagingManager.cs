/*
 * Queues short messages and exposes the one on screen through the Message reactive property.
 * AddMessage turns messages away until the basic tutorial is complete and while the new
 * bathyscaphe tutorial can show. Accepted messages join a pending list, and one is promoted only
 * when nothing is shown. DeleteCurrentMessage promotes the next pending message, or sets null,
 * then fires OnClose.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using UniRx;
using DrasaRa.Bathyscapher.Model.Tutorial;

namespace DrasaRa.Bathyscapher.Model.Messaging {
	public class ShortMessagingManager {
		private TutorialManager tutorialManager; 
		private List<ShortMessage> messages = new List<ShortMessage>();

		private ReactiveProperty<ShortMessage> message = new ReactiveProperty<ShortMessage>();
		private Subject<Null> onClose = new Subject<Null>();

		public ShortMessagingManager(TutorialManager tutorialManager) {
			this.tutorialManager = tutorialManager;
		}

		public IObservable<Null> OnClose {
			get { return onClose; }
		}

		public IReadOnlyReactiveProperty<ShortMessage> Message {
			get { return message; }
		}

		public bool AddMessage(ShortMessageType type, Block onClick = null, string quantity = null, bool replaceable = false, bool showOverAll = false) {
			if (!tutorialManager.State.BasicTutorialCompleted || tutorialManager.CanShowNewBathyscapheTutorial)
				return false;

			var message = new ShortMessage(type, onClick, quantity, replaceable);
			return AddMessage(message);
		}

		public void DeleteCurrentMessage() {
			if (this.message == null)
				return;
			
			CheckCurrentMessage();
			onClose.OnNext(null);
		}

		private bool AddMessage(ShortMessage message) {
			if (message == null)
				return false;

			// A replaceable message drops only the first pending message of its type; the one
			// already on screen is not in the list and stays.
			if (message.replaceable) {
				foreach (var item in messages) {
					if (item.type == message.type) {
						messages.Remove(item);
						break;
					}
				}
			}

			messages.Add(message);

			// A new message waits behind the current one instead of taking its place.
			if (this.message.Value == null)
				CheckCurrentMessage();

			return true;
		}

		private void CheckCurrentMessage() {
			if (messages.Count > 0) {
				// The oldest pending message goes first, so the queue is first in, first out.
				message.Value = messages[0];
				messages.Remove(message.Value);
			} else 
				message.Value = null;
		}
	}
}
