/*
 * Keeps up to 50 scene snapshots taken with SceneController.GetCurrent and puts them back with
 * SceneController.Load, dropping the oldest past 50. The loading flag is set in Restore and
 * cleared once that load settles; while it is set, RememberState and UndoOneStep do nothing.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS;
using IxvoNo.DTS.Products;

namespace BelnoMex
{
	public static partial class Core
	{
		/// <summary>
		/// snapshots of the scene to go back to, the oldest (the opened document) kept at the bottom
		/// </summary>
		public static class UndoHistory
		{
			private const int MaxStates = 50;
			private static readonly List<RevisionData> states = new List<RevisionData>();
			private static bool loading;

			public static void RememberState()
			{
				if (loading)
					return;
				var current = SceneController.GetCurrent();
				// A snapshot equal to the top one is skipped, so calls without edits in between
				// add nothing.
				if (states.Count > 0 && Same(current, states[states.Count - 1]))
					return;
				states.Add(current);
				if (states.Count > MaxStates)
					states.RemoveAt(0);
			}

			public static void UndoOneStep()
			{
				if (loading || states.Count == 0)
					return;
				var current = SceneController.GetCurrent();
				// Pops snapshots equal to the present scene but always keeps the bottom one: with
				// [A, B] and the scene at B, B goes and A is restored, staying on top until the
				// next undo pops it.
				while (states.Count > 1 && Same(current, states[states.Count - 1]))
					states.RemoveAt(states.Count - 1);
				if (!Same(current, states[states.Count - 1]))
					Restore(states[states.Count - 1]);
			}

			public static void JumpToCustomState(RevisionData state)
			{
				Restore(state);
			}

			internal static void Clear()
			{
				states.Clear();
			}

			private static void Restore(RevisionData state)
			{
				loading = true;
				SceneController.Load(state).Always(() => loading = false);
			}

			private static bool Same(RevisionData a, RevisionData b)
			{
				return a.ChangesToSave(new DocumentRevisionInfo(Guid.Empty, Guid.Empty, b)) == RevisionDelta.THERE_IS_NO_CHANGES;
			}
		}
	}
}
