/*
 * Posts requests to the game server as a single "data" form field, then hands each reply to the
 * subclass's ResponseFromServer or shows the error in a message box.
 */
using System;
using System.Collections;
using UnityEngine;

public class NetworkObject : BaseObject
{
	public void RequestToServer(string url, string content, bool show = true)
	{
		StartCoroutine(Request(url, content));
	}

	IEnumerator Request(string url, string content)
	{
		WWWForm form = new WWWForm();
		form.AddField("data", content);
		string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8124/";
		WWW www = new WWW(server.TrimEnd('/') + "/" + url, form);
		yield return www;

		if (string.IsNullOrEmpty(www.error))
			ResponseFromServer(www.text);
		else
			ShowNetworkErrorMsg(www.error);
	}

	protected virtual void ResponseFromServer(string content)
	{
	}

	public void ShowNetworkErrorMsg(string content)
	{
		g.gl.MessageAdd = content;
		showMessageBox(2, 15);
	}
}
