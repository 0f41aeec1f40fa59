/*
 * Posts a title and body as form fields to a fixed remote logging endpoint through BgServer,
 * passing any reply to LogResult.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using UniRx;

public static class LogUtils {
	
	public static void SendRemoteLog(string title, string body) {
		WWWForm form = new WWWForm();
		form.AddField("title", title);
		form.AddField("body", body);

		string url = "https://remotelog.example/_temp_sb_emailer.php";

		BgServer.CreatePost(url, form, null, false)
			.Subscribe(
				x => { LogResult(x); }
			);
	}

	private static void LogResult(string result) {
	}
}
