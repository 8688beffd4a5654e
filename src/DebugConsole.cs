/*
 * Keeps one persistent, hidden console object that writes stored messages into a UI Text. Awake
 * registers the static instance, keeps it across scene loads and deactivates it.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugConsole : MonoBehaviour
{
	private const int maxMessagesCount = 30;
	private static DebugConsole instance;
	[SerializeField]
	private Text text;
	private StringBuilder sb = new StringBuilder();
	private LinkedList<string> messages = new LinkedList<string>();

	public static void AddMessage(string tag, string message)
	{
	}

	private void Awake ()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		gameObject.SetActive(false);
	}

	private void UpdateConsole()
	{
		sb.Clear();
		// Walks the list from Last back to First, so the newest message is printed at the top.
		var node = messages.Last;
		while (node != null)
		{
			sb.AppendLine(node.Value);
			node = node.Previous;
		}
		text.text = sb.ToString();
	}
}
