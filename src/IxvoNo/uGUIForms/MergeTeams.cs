/*
 * Asks which of two teams should remain after a merge, with one button per team plus a cancel
 * button. Clicking a team's button merges the other team into it and passes a ServerError and that
 * button's callbacks to onCompleted; cancel reports OK. Each button's label is filled in later,
 * when that team's lookup finishes.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using System;

namespace IxvoNo.uGUIForms
{
	public class MergeTeams : MessageBase
	{
		public IPromise Initialize(Guid team1Id, Guid team2Id, Action<ServerError, ButtonProcessResultCallbacks> onCompleted)
		{
			Initialize(LocalizationKey.MERGE_TEAMS_PROMPT, minWidth: 400f);

			// team 1 button
			CenteredButton team1button = InstantiateControl<CenteredButton>(Layout.panel.transform);
			team1button.Initialize(callbacks =>
			{
				// Team 1 is kept as the main team and team 2 is the donor; the second button swaps
				// the two.
				MergeAndComplete(team1Id, team2Id).Done(error => onCompleted(error, callbacks));
			});
			Root.Root.Data.Teams.Get(team1Id, false).Done(team1 => team1button.SetLabel(team1.name));

			// team 2 button
			CenteredButton team2button = InstantiateControl<CenteredButton>(Layout.panel.transform);
			team2button.Initialize(callbacks =>
			{
				MergeAndComplete(team2Id, team1Id).Done(error => onCompleted(error, callbacks));
			});
			Root.Root.Data.Teams.Get(team2Id, false).Done(team2 => team2button.SetLabel(team2.name));

			AddRoundButton<Cancel>(Anchor.LowerCenter, 1).Initialize(callbacks => onCompleted(ServerError.OK, callbacks));

			return new Deferred().Resolve();
		}

		IPromise<ServerError> MergeAndComplete(Guid teamMain, Guid teamDonor)
		{
			// A failed merge becomes UNKNOWN instead of a rejection, so the Done handlers above
			// run on success and failure alike.
			var result = Deferred<ServerError>.GetFromPool();
			Root.Root.Data.Teams.MergeTeams(teamMain, teamDonor)
				.Done(() => result.Resolve(ServerError.OK))
				.Fail(ex => result.Resolve(ServerError.UNKNOWN));
			return result;
		}
	}
}
