using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using MoreMountains.Tools;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms.Impl;

public class LeaderBoardManager : MonoBehaviour {

	public string leaderboard;
	/// <summary>
	/// Highest score sent to the leaderboard in this session. It starts at 0 and is not persisted.
	/// </summary>
	float _sessionHighScore;

	/// <summary>
	/// These are indexed by (int)DayOfWeek, where Sunday is 0 and Saturday is 6, so the order must
	/// stay Sunday first.
	/// </summary>
	string[] _iosLeaderboards = { "SundayMonstarLB", "MondayMonstarLB", "TuesdayMonstarLB", "WednesdayMonstarLB", "ThursdayMonstarLB", "FridayMonstarLB", "SaturdayMonstarLB" };

	public bool IsAuthenticated { get; set; }
	public bool ClearCache { get; set; }
	
	void Start ()
	{
		if (GameManager.IsAmazonBuild) return;
		//initialize PlayGamesPlatform
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
	    .EnableSavedGames()
	    .Build();
		PlayGamesPlatform.InitializeInstance(config);
		// Activate the Google Play Games platform
		PlayGamesPlatform.DebugLogEnabled = false;
		PlayGamesPlatform.Activate();
		
		// Sign-in is attempted automatically once the platform is initialized and activated.
		LogIn();
	}

	public void LogIn()
	{
		if (GameManager.IsAmazonBuild) return;
		PlayGamesPlatform.Activate();
		if (!Social.localUser.authenticated)
		{
			// Authentication is asynchronous, so IsAuthenticated only changes when this callback
			// runs.
			Social.localUser.Authenticate((bool success) =>
			{
				if (success)
				{
					Debug.Log("Login Sucess");
					IsAuthenticated = true;
				}
				else
				{
					Debug.Log("Login failed");
					IsAuthenticated = false;
				}
			});
		}
		else
			IsAuthenticated = true;
	}

	public void OnShowLeaderBoard()
	{
		if (GameManager.IsAmazonBuild || !IsAuthenticated)
		{
			// When not signed in, this starts a login and returns without showing anything, so the
			// caller has to invoke it again after sign-in.
			if (!GameManager.IsAmazonBuild && !IsAuthenticated) LogIn();
			return;
		}
		((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(leaderboard);
	}

	public void GetLeaderboard()
	{
		if (GameManager.IsAmazonBuild) return;
	}

	public void UpdateDailyScore(int score)
	{
		if (GameManager.IsAmazonBuild) return;
		print ("Game score " + score);

		// Scores equal to the session best are still submitted. For example, with a best of 50, a
		// score of 50 is sent again, while 40 is dropped, as is any score of 0 or below.
		if (score <= 0 || !Social.localUser.authenticated || score < _sessionHighScore) return;
		_sessionHighScore = score;
		SubmitScore(score);
	}


	private void SubmitScore(int score)
	{
		if (GameManager.IsAmazonBuild) return;
		// This uses the leaderboard field, not the per-day IDs.
		string leaderboardID = GetLeaderBoardID();
		print ("Submitted Score LB id " + leaderboardID);
		Social.ReportScore(score, leaderboardID, success => {
			if (success) {
				print ("Update Score Success " + score);
			} else {
				print ("Update Score Fail");
			}
		});
	}

	public void OnLogOut()
	{
		if (GameManager.IsAmazonBuild) return;
		((PlayGamesPlatform)Social.Active).SignOut();
	}

	public string GetLeaderBoardID()
	{
		return leaderboard;
	}

	public string GetLeaderBoardID(TimeScope timeScope)
	{
		// For example, on a Wednesday the day is 3, which gives "WednesdayMonstarLB". Any other
		// scope falls through to the overall board.
		if(timeScope == TimeScope.Today) {
			var day = GetDay ();
			if (day < _iosLeaderboards.Length)
				return _iosLeaderboards [day];
		}

		return "OverallMonstarLB";
	}

	int GetDay() {
		// This uses the device's local clock and time zone.
		return (int)System.DateTime.Now.DayOfWeek;
	}
}
