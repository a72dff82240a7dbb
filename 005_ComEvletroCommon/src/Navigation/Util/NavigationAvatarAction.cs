/*
 * Pairs a display label with an action to run when it is chosen.
 */
using System;
namespace Com.Evletro.Common.Navigation.Util
{
	public class NavigationAvatarAction
	{
		public string Label { get; set; }

		public Action Action { get; set; }
	}
}
