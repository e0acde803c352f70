// Stand-in for the PlayFab sign-in and leaderboard service: accounts, display names and statistics
// kept in memory while the program runs; every answer comes on the next frame, as the service's do.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.ClientModels
{
	public class GetPlayerCombinedInfoRequestParams { public bool GetUserAccountInfo; }

	public class LoginWithCustomIDRequest
	{
		public string CustomId;
		public bool? CreateAccount;
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	public class UserAccountInfo { public string PlayFabId; }

	public class GetPlayerCombinedInfoResultPayload { public UserAccountInfo AccountInfo; }

	public class LoginResult
	{
		public bool NewlyCreated;
		public string PlayFabId;
		public GetPlayerCombinedInfoResultPayload InfoResultPayload;
	}

	public class StatisticUpdate
	{
		public string StatisticName;
		public int Value;
	}

	public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }

	public class UpdatePlayerStatisticsResult { }

	public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }

	public class UpdateUserTitleDisplayNameResult { public string DisplayName; }

	public class GetLeaderboardRequest
	{
		public string StatisticName;
		public int? MaxResultsCount;
		public int StartPosition;
	}

	public class PlayerLeaderboardEntry
	{
		public string DisplayName, PlayFabId;
		public int Position, StatValue;
	}

	public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
}

namespace PlayFab
{
	public class PlayFabError { public string ErrorMessage; }

	public static class PlayFabClientAPI
	{
		class Account
		{
			public string Id, DisplayName;
			public Dictionary<string, int> Statistics = new Dictionary<string, int>();
		}

		static Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		static Account signedIn;

		static PlayFabClientAPI()
		{
			Engine.Resetting += () =>
			{
				accounts.Clear();
				signedIn = null;
			};
		}

		static Account SignedIn => signedIn ?? throw new InvalidOperationException("Must be logged in to call this method");

		static void Answer<T>(Func<T> work, Action<T> resultCallback, Action<PlayFabError> errorCallback) => Engine.Later(() =>
		{
			T result;
			try
			{
				result = work();
			}
			catch (InvalidOperationException e)
			{
				errorCallback?.Invoke(new PlayFabError { ErrorMessage = e.Message });
				return;
			}
			resultCallback?.Invoke(result);
		});

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) => Answer(() =>
		{
			bool created = !accounts.ContainsKey(request.CustomId ?? "");
			if (created && request.CreateAccount != true) throw new InvalidOperationException("User not found");
			if (created) accounts[request.CustomId] = new Account { Id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
			signedIn = accounts[request.CustomId];
			bool info = request.InfoRequestParameters?.GetUserAccountInfo == true;
			return new LoginResult
			{
				NewlyCreated = created,
				PlayFabId = signedIn.Id,
				InfoResultPayload = new GetPlayerCombinedInfoResultPayload { AccountInfo = info ? new UserAccountInfo { PlayFabId = signedIn.Id } : null }
			};
		}, resultCallback, errorCallback);

		public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback) => Answer(() =>
		{
			// Each value replaces the stored one here, whereas PlayFab applies the statistic's
			// configured aggregation, such as Max or Sum, and refuses client posts unless the
			// title allows them.
			foreach (StatisticUpdate s in request.Statistics) SignedIn.Statistics[s.StatisticName] = s.Value;
			return new UpdatePlayerStatisticsResult();
		}, resultCallback, errorCallback);

		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback) => Answer(() =>
		{
			// Any name is accepted here, null and duplicates included, whereas PlayFab rejects
			// names outside 3 to 25 characters and names another player of the title already has.
			SignedIn.DisplayName = request.DisplayName;
			return new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName };
		}, resultCallback, errorCallback);

		/// <summary>Highest first, positions from 0.</summary>
		public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback) => Answer(() =>
		{
			_ = SignedIn;
			// MaxResultsCount has no upper bound here, while PlayFab allows at most 100.
			return new GetLeaderboardResult
			{
				Leaderboard = accounts.Values.Where(a => a.Statistics.ContainsKey(request.StatisticName))
					.OrderByDescending(a => a.Statistics[request.StatisticName])
					.Select((a, i) => new PlayerLeaderboardEntry { DisplayName = a.DisplayName, PlayFabId = a.Id, Position = i, StatValue = a.Statistics[request.StatisticName] })
					.Skip(request.StartPosition).Take(request.MaxResultsCount ?? 10).ToList()
			};
		}, resultCallback, errorCallback);
	}
}
