using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Active while the local player has messages waiting (GameViewController.Messages, by playerId):
/// shows the first one in an alert; closing it removes the message and lets GameViewController
/// pick the next tool, which is this one again while messages remain. Map taps do nothing.
/// </summary>
public class MessageTool : LocalPlayerTool
{
	public override void OnEnable() {
		base.OnEnable();
		List<string> messages = PendingMessages();
		if (messages != null && messages.Count > 0) {
			AlertViewController.Instance.Show(messages[0], MessageClosed, 0);
		}
	}

	private List<string> PendingMessages() {
		if (gameViewController == null || localPlayer == null || gameViewController.Messages == null) {
			return null;
		}
		List<string> messages;
		gameViewController.Messages.TryGetValue(localPlayer.playerId, out messages);
		return messages;
	}

	private void MessageClosed() {
		List<string> messages = PendingMessages();
		if (messages != null && messages.Count > 0) {
			messages.RemoveAt(0);
		}
		gameViewController.UpdatePlayerTool();
	}

	public override void UpdateUserInterface() {
		gameViewController.incorporacion.SetActive(false);
		gameViewController.ataque.SetActive(false);
		gameViewController.reagrupe.SetActive(false);
		gameViewController.StatusButton.gameObject.SetActive(false);
	}
}
